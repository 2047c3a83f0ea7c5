namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Indicates that the device implementing this interface has digital output capabilities.
    /// </summary>
    public interface IDigitalOutput
    {
        /// <summary>
        /// Gets or sets the current output value on the device.
        /// </summary>
        ushort DigitalOutputs { get; set; }
    }
}
