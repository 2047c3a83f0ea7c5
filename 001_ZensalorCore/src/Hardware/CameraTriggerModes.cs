namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Optical image sensor trigger modes.
    /// </summary>
    public enum CameraTriggerModes
    {
        /// <summary>
        /// Capturing images is controlled via software.
        /// </summary>
        Software,

        /// <summary>
        /// Capturing images is controlled via a hardware pin.
        /// </summary>
        External
    }
}
