/*
 * Reads legacy per-sequence metadata from XML and maps it onto the current metadata type.
 * FromByteArray decodes UTF-8 bytes, drops a leading byte-order mark and deserializes. Convert
 * then spreads the legacy acquisition, image and signal sections across the new acquisition,
 * camera, calibration and signal records.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Zensalor.Core.Compatibility
{
	/// <summary>
	/// Needed for interoperability with Windows version.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(AcquisitionMetadata))]
	[XmlInclude(typeof(SignalMetadata))]
	[XmlInclude(typeof(ImageMetadata))]
	[XmlInclude(typeof(List<ImageROI>))]
	[XmlRoot(ElementName = "ImageSequenceMetaData")]
	public class ImageSequenceMetadata
	{
		/// <summary>
		/// Reads metadata stored as UTF-8 XML bytes, with or without a byte-order mark.
		/// </summary>
		public static ImageSequenceMetadata FromByteArray(byte[] bytes)
		{
			// Encoding.UTF8.GetString keeps a byte-order mark as the character U+FEFF, so it is
			// trimmed to make the text start with the XML itself.
			var xml = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

			var ser = new XmlSerializer(typeof(ImageSequenceMetadata));
			using var tr = new StringReader(xml);
			return (ImageSequenceMetadata)ser.Deserialize(tr);
		}

		/// <summary>
		/// Sub-objects and tag lists start non-null so Convert can read them even when the XML
		/// omits them; the fresh Id is replaced whenever the XML supplies one.
		/// </summary>
		public ImageSequenceMetadata()
		{
			Acquisition = new AcquisitionMetadata();
			Image = new ImageMetadata();
			Signals = new SignalMetadata();
			IntegerTags = new List<SerializableKeyValuePair<string, int>>();
			StringTags = new List<SerializableKeyValuePair<string, string>>();
			DoubleTags = new List<SerializableKeyValuePair<string, double>>();
			BoolTags = new List<SerializableKeyValuePair<string, bool>>();
			OperationHistory = new List<string>();
			Id = Guid.NewGuid();
		}

		public string Name { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime DateModified { get; set; }

		public AcquisitionMetadata Acquisition { get; set; }

		public SignalMetadata Signals { get; set; }

		public ImageMetadata Image { get; set; }

		public string CameraModel { get; set; }

		public string CameraName { get; set; }

		public int CameraIndex { get; set; }

		public string Comment { get; set; }

		public Guid Id { get; set; }

		public List<string> OperationHistory { get; set; }

		public List<SerializableKeyValuePair<string, int>> IntegerTags { get; set; }
		public List<SerializableKeyValuePair<string, string>> StringTags { get; set; }
		public List<SerializableKeyValuePair<string, double>> DoubleTags { get; set; }
		public List<SerializableKeyValuePair<string, bool>> BoolTags { get; set; }


		/// <summary>
		/// Averaging becomes the iteration count, StartTime the start delay, and the camera mode
		/// comes from the string tag "Gain mode", or empty if absent. Sampling time is the
		/// reciprocal of the frame rate, e.g. 50 fps gives 0.02; a zero frame rate yields infinity.
		/// Each region is converted with ToRect, and pixel sizes become the calibration scale.
		/// </summary>
		public Zensalor.Core.ImageSequenceMetadata Convert()
		{
			return new Zensalor.Core.ImageSequenceMetadata
			{
				Name = Name,
				Id = Id,
				DateCreated = DateCreated,
				DateModified = DateModified,
				Comment = Comment,
				Acquisition = new AcquisitionInfo()
				{
					FrameCount = Acquisition.NumberOfFrames,
					IterationCount = Image.Averaging,
					StartDelay = Acquisition.StartTime,
					TriggerMode = Acquisition.TriggerMode
				},
				Image = new CameraInfo
				{
					Binning = Image.Binning,
					BitDepth = Image.BitDepth,
					Gain = Image.Gain,
					CameraModel= CameraModel,
					Regions = Image.Regions.Select(r => r.ToRect()).ToArray(),
					Width = Image.Width,
					Height = Image.Height,
					Mode = StringTags.FirstOrDefault(kvp => kvp.Key == "Gain mode")?.Value ?? "",
					ExposureTime = Acquisition.ExposureTime,
					SamplingTime = 1.0 / Acquisition.FrameRate,
				},
				Calibration = new Hardware.CalibrationInfo
				{
					Scale = new ImageScale(Image.PixelSize, Image.PixelSizeY)
				},
				Signals = new SignalInfo()
				{
					BitDepth = Signals.BitDepth,
					NumberOfChannels = Signals.NumberOfChannels,
					NumberOfSamples = Signals.NumberOfSamples,
					SamplingTime = Signals.SamplingTime,
					StartTime = Signals.StartTime,
				},
				History = OperationHistory
			};
		}
	}
}
