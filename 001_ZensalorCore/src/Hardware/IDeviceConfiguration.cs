namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Represents a way to configure hardware devices.
    /// </summary>
    public interface IDeviceConfiguration<TDevice>
    {
        /// <summary>
        /// Applies the values stored in this configuration to the provided <typeparamref name="TDevice"/>.
        /// </summary>
        void Apply(TDevice device);
    }
}
