namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Base interface for all devices this software operates.
    /// </summary>
    public interface IHardwareDevice
    {
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        string Name { get; }
    }
}
