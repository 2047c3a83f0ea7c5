using System.Runtime.Serialization;

namespace Zensalor.Core.Hardware
{
	/// <summary>
	/// Persisted settings for an image source, read and written by the data contract serializer.
	/// </summary>
	[DataContract]
	public class CameraConfiguration
		: ConfigurationBase
	{
		/// <summary>
		/// Populates the configuration with the properties of the camera.
		/// </summary>
		/// <param name="cam"></param>
		public CameraConfiguration(ImageSource cam)
		{
			Name = cam.Name;
			IsEnabled = true;
			ReverseX = cam.ReverseX;
			ReverseY = cam.ReverseY;
		}

		public CameraConfiguration()
		{ }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public bool IsEnabled { get; set; }

		[DataMember]
		public bool ReverseX { get; set; }

		[DataMember]
		public bool ReverseY { get; set; }

		/// <summary>
		/// Called after a device was initialized and the device configuration is applied.
		/// </summary>
		/// <param name="cam"></param>
		public virtual void Apply(ImageSource cam)
		{
			cam.Name = Name;
			cam.ReverseX = ReverseX;
			cam.ReverseY = ReverseY;
		}
	}
}
