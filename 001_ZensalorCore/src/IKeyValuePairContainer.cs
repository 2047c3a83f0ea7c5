/*
 * Typed tag store keyed by string. Each getter takes a default value, and each setter stores one
 * type. For string reads the default parameter is an empty string.
 */
namespace Zensalor.Core
{
    public interface IKeyValuePairContainer
    {
        int GetIntegerTag(string key, int defaultValue);
        string GetStringTag(string key, string defaultValue = "");
        double GetDoubleTag(string key, double defaultValue);
        bool GetBoolTag(string key, bool defaultValue);

        void SetIntegerTag(string key, int value);
        void SetStringTag(string key, string value);
        void SetDoubleTag(string key, double value);
        void SetBoolTag(string key, bool value);
    }
}
