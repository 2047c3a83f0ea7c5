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

	/// <summary>
	/// Interface for hardware devices such as LED shutters or trigger controllers.
	/// </summary>
	/// <typeparam name="TConfig"></typeparam>
	public interface IHardwareDevice<TConfig>
		: IHardwareDevice
		where TConfig : ConfigurationBase
	{
		/// <summary>
		/// The serial number of the device
		/// </summary>
		string SerialNumber => string.Empty;

		/// <summary>
		/// Returns the current configuration of the device.
		/// </summary>
		/// <returns></returns>
		TConfig GetCurrentConfig();

		/// <summary>
		/// Returns a unique identifier of the device.
		/// </summary>
		/// <returns></returns>
		string GetDeviceId() => Name;
	}
}
