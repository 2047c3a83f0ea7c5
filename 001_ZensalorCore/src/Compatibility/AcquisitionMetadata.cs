using System.Xml.Serialization;

namespace Zensalor.Core.Compatibility
{
	/// <summary>
	/// Represents the state of the camera at the time of acquisition.
	/// Needed for interoperability with Windows version.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "AcquisitionMetaData")]
	public class AcquisitionMetadata
	{
		public AcquisitionMetadata()
		{

		}

		public double ExposureTime { get; set; }
		public double FrameRate { get; set; }

		public double StartTime { get; set; }

		public int NumberOfFrames { get; set; }

		public string TriggerMode { get; set; }
	}
}
