/*
 * Exception type carrying the affected device's name beside the usual message and inner exception;
 * every constructor sets DeviceName, and the first leaves the base default message.
 */
using System;

namespace Zensalor.Core.Hardware
{
	public class UsbDeviceException : Exception
	{
		public UsbDeviceException(string deviceName)
		{
			DeviceName = deviceName;
		}

		public UsbDeviceException(string deviceName, string message) : base(message)
		{
			DeviceName = deviceName;
		}

		public UsbDeviceException(string deviceName, string message, Exception inner) : base(message, inner)
		{
			DeviceName = deviceName;
		}

		/// <summary>
		/// Name of the device the error occurred on.
		/// </summary>
		public string DeviceName { get; init; }
	}
}
