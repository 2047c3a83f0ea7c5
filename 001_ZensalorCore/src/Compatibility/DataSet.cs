/*
 * Mirrors the legacy dataset XML so XmlSerializer can read it. FromXml deserializes a whole file
 * into this object, which then serves as the source for building a current dataset.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Zensalor.Core.Compatibility
{
	[XmlInclude(typeof(Waveform))]
	[XmlInclude(typeof(Tag))]
	public class DataSet
	{
		public DataSet()
		{
			Waveforms = new List<Waveform>();
		}

		public static DataSet FromXml(string path)
		{
			using var fileStream = File.OpenRead(path);
			var serializer = new XmlSerializer(typeof(DataSet));
			return (DataSet)serializer.Deserialize(fileStream);
		}


		public DateTime DateCreated { get; set; }

		public DateTime DateModified { get; set; }

		public Guid Id { get; set; }

		public string Name { get; set; }

		public string Comment { get; set; }

		public List<Tag> Tags { get; set; }

		public List<string> FileList { get; set; }

		/// <summary>
		/// Has no setter, so XmlSerializer adds the read waveforms to the list created in the
		/// constructor; without that initialization the list would be null.
		/// </summary>
		public List<Waveform> Waveforms { get; }

		public Range<double> SelectedTimeRange { get; set; }

		public List<string> Log { get; set; }
	}
}
