namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Indicates that the device implementing this interface has stimulator capabilities.
    /// </summary>
    public interface IStimulator
    {
        /// <summary>
        /// If set to true, disables the current stimulator unit on the device.
        /// </summary>
        bool DisableStim { get; set; }
    }
}
