/*
 * Shutter states, and an interface for reading or setting a device's shutter mode.
 */
namespace Zensalor.Core
{
    public enum ShutterModes
    {
        Closed,
        Open,
        ForcedOpen,
    }

    public interface IShutterControl
    {
        ShutterModes ShutterMode { get; set; }
    }
}
