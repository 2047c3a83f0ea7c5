namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Indicates that the device implementing this interface has shutter capabilities.
    /// </summary>
    public interface IShutterControl
    {
        /// <summary>
        /// Sets the shutter mode of the device implementing this interface.
        /// </summary>
        ShutterModes ShutterMode { set; }
    }

    /// <summary>
    /// Enumerates the possible shutter modes for devices that implement <see cref="IShutterControl"/>.
    /// </summary>
    public enum ShutterModes
    {
        /// <summary>
        /// The shutter is closed and no light passes through.
        /// </summary>
        Closed,

        /// <summary>
        /// The shutter is opened normally via external stimulator trigger.
        /// </summary>
        Open,

        /// <summary>
        /// The shutter is opened from user command and overrides stimulator triggers.
        /// </summary>
        ForcedOpen
    }
}
