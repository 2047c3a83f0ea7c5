/*
 * Holds the fixed field type and value count that Tiff.Tags assigns to a tag id.
 */
namespace Zensalor.Framework.IO
{
    public class TiffTagInfo
    {
        public TiffTagInfo(Tiff.TagTypes type, int count)
        {
            Type = type;
            Count = count;
        }
        public Tiff.TagTypes Type { get; }
        public int Count { get; }

    }
}
