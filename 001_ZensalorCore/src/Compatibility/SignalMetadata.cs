using System.Xml.Serialization;

namespace Zensalor.Core.Compatibility
{
	/// <summary>
	/// Represents the state of the camera at the time of acquisition.
	/// Needed for interoperability with Windows version.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "SignalMetaData")]
	public class SignalMetadata
	{
		public SignalMetadata()
		{ 

		}

		public double SamplingTime { get; set; }

		/// <summary>
		/// Stored as an integer, unlike the double StartTime of acquisitions.
		/// </summary>
		public int StartTime { get; set; }

		public int NumberOfChannels { get; set; }
		public int NumberOfSamples { get; set; }

		public int BitDepth { get; set; }
	}
}
