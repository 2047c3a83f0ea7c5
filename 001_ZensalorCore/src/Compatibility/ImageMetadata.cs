/*
 * Image section of legacy metadata; constructor defaults (16-bit, averaging and binning 1, empty
 * regions) remain for elements the XML omits.
 */
using System.Xml.Serialization;

namespace Zensalor.Core.Compatibility
{
	/// <summary>
	/// Needed for interoperability with Windows version.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "ImageMetaData")]
	public class ImageMetadata
	{
		public ImageMetadata()
		{
			BitDepth = 16;
			Regions = new List<ImageROI>();
			Averaging = 1;
			Binning = 1;
		}
		public int Averaging { get; set; }

		public int Binning { get; set; }

		public double Gain { get; set; }

		public int BitDepth { get; set; }

		public int Height { get; set; }

		public int Width { get; set; }

		public double PixelSize { get; set; }

		public double PixelSizeY { get; set; }

		public List<ImageROI> Regions { get; set; }

		public int GetFrameSize()
		{
			// Counts 2 bytes per pixel whatever BitDepth says, e.g. 640x480 gives 614400 bytes.
			return Width * Height * 2;
		}
	}
}
