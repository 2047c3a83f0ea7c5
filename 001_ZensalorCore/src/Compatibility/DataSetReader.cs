/*
 * Converts a legacy XML dataset into the current dataset type. Open loads the XML and walks its
 * file list, resolving each entry against the XML file's own folder. It reads image sequences and
 * CSV waveforms, adds them to the new dataset, then copies name, dates, tags, log and comment, and
 * enables change tracking just before returning. ConvertMetadata copies only the metadata and the
 * listed file names, reading no data file.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Zensalor.Core.IO;

namespace Zensalor.Core.Compatibility
{
	public class DataSetReader
	{
		/// <summary>
		/// When true, image files become VirtualImageSequence items wrapping their reader instead
		/// of being read in full, and the dataset is flagged virtual.
		/// </summary>
		public bool OpenImagesAsVirtual { get; set; }

		public Zensalor.Core.DataSet Open(string filePath, IProgress<double> progress = null, CancellationToken cancelToken = default)
		{
			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException();
			}

			DataSet legacyDataSet = DataSet.FromXml(filePath);

			Zensalor.Core.DataSet dataSet = Zensalor.Core.DataSet.Create(legacyDataSet.Name);
			// Set before the items are added, as each item takes it as its ParentId.
			dataSet.Id = legacyDataSet.Id;

			foreach (string name in legacyDataSet.FileList)
			{
				// Only the file-name part of each entry is kept, so files are looked up beside the
				// XML file whatever folder the list records; entries with no file name are
				// skipped.
				string fileName = Path.GetFileName(name);
				if (string.IsNullOrEmpty(fileName))
				{
					continue;
				}

				string path = Path.Combine(Path.GetDirectoryName(filePath), fileName);
				// A listed file that is missing is traced and skipped, and the load goes on.
				if (!File.Exists(path))
				{
					Trace.WriteLine(fileName + " not found.");
					continue;
				}

				try
				{
					var extension = Path.GetExtension(path).ToLowerInvariant();
					IData item = null;
					if (extension == ".raw" || extension == ".tif" || extension == ".gsd")
					{
						ImageSequenceReader imageReader = ImageSequenceReader.Create(path);

						if (OpenImagesAsVirtual)
						{
							item = new VirtualImageSequence(imageReader);
						}
						else
						{
							item = imageReader.Open(progress, cancelToken);
							// On cancellation the loop stops before the partly read item is added,
							// and the method still returns a dataset holding the items read so
							// far.
							if (cancelToken.IsCancellationRequested)
							{
								break;
							}
						}

						if (item is IMutableData mutableData)
						{
							mutableData.DateModified = imageReader.Metadata.DateModified;
							mutableData.DateSaved = DateTime.Now;
						}

						// Names containing the dataset name keep only the text after the last
						// underscore, e.g. "Exp1_cam2" in dataset "Exp1" becomes "cam2".
						if (item.Name.Contains(legacyDataSet.Name))
						{
							item.Name = item.Name.Split('_').Last();
						}
						dataSet.Add(item);
						dataSet.FileNames.Add(fileName);


					}
					else if (extension == ".csv")
					{
						using var stream = File.OpenRead(path);
						// Each CSV file gives its own waveforms; the legacy waveform objects are
						// emptied before each file is read.
						var waves = ReadWaveforms(stream, legacyDataSet.Waveforms);
						foreach (var w in waves)
						{
							dataSet.Add(w);
						}

					}
				}
				catch (Exception e)
				{
					Trace.WriteLine("Failed to read " + fileName + " :\n" + e.Message);
					throw;
				}
			}

			dataSet.Name = legacyDataSet.Name;

			dataSet.DateCreated = legacyDataSet.DateCreated;
			dataSet.DateModified = legacyDataSet.DateCreated;
			dataSet.DateSaved = DateTime.Now;
			dataSet.IsVirtual = OpenImagesAsVirtual;

			if (legacyDataSet.Tags != null)
			{
				var newTags = legacyDataSet.Tags.Select(t => t.Name).ToList();
				foreach (var tag in newTags)
				{
					dataSet.AddTag(tag);
				}
			}
			if (legacyDataSet.Log is not null && legacyDataSet.Log.Count > 0)
			{
				dataSet.Log.AddRange(legacyDataSet.Log);
			}
			if (!string.IsNullOrEmpty(legacyDataSet.Comment))
			{
				dataSet.Comment = legacyDataSet.Comment;
			}
			dataSet.FilePath = filePath;
			dataSet.EnableChangeTracking();
			return dataSet;
		}

		/// <summary>
		/// Builds a dataset from the XML alone: file names are kept exactly as listed, paths
		/// included, and no data file is opened or added as an item.
		/// </summary>
		public static Zensalor.Core.DataSet ConvertMetadata(string filePath)
		{
			DataSet legacyDataSet = DataSet.FromXml(filePath);
			Zensalor.Core.DataSet dataSet = Zensalor.Core.DataSet.Create(legacyDataSet.Name);

			dataSet.Name = legacyDataSet.Name;
			dataSet.DateCreated = legacyDataSet.DateCreated;
			dataSet.DateModified = legacyDataSet.DateCreated;

			if (legacyDataSet.Tags != null)
			{
				var newTags = legacyDataSet.Tags.Select(t => t.Name).ToList();
				foreach (var tag in newTags)
				{
					dataSet.AddTag(tag);
				}
			}
			if (legacyDataSet.Log is not null && legacyDataSet.Log.Count > 0)
			{
				dataSet.Log.AddRange(legacyDataSet.Log);
			}
			if (!string.IsNullOrEmpty(legacyDataSet.Comment))
			{
				dataSet.Comment = legacyDataSet.Comment;
			}

			dataSet.FilePath = filePath;
			foreach (var fileName in legacyDataSet.FileList)
			{
				dataSet.FileNames.Add(fileName);
			}

			dataSet.Id = legacyDataSet.Id;
			dataSet.DateSaved = DateTime.Now;


			dataSet.EnableChangeTracking();
			return dataSet;
		}
		/// <summary>
		/// Reuses the legacy waveforms as accumulators. After clearing them and skipping the
		/// header, each row must have 2N+1 columns for N waveforms, and waveform i reads column
		/// 2i+1 with invariant culture; empty cells are skipped, so lengths may differ. With 2
		/// waveforms a row needs 5 columns, and values come from columns 1 and 3.
		/// </summary>
		private static Zensalor.Core.Waveform[] ReadWaveforms(Stream stream, IReadOnlyList<Compatibility.Waveform> waves)
		{
			foreach (var wave in waves)
			{
				wave.ClearValues();
			}
			using var textReader = new StreamReader(stream);
			textReader.ReadLine();
			string line;
			while ((line = textReader.ReadLine()) != null)
			{
				var columns = line.Split(',');
				if (columns.Length != waves.Count * 2 + 1)
				{
					throw new FormatException("Unexpected number of columns in CSV stream.");
				}
				for (int i = 0; i < waves.Count; i++)
				{
					if (!string.IsNullOrEmpty(columns[i * 2 + 1]))
					{
						waves[i].AddValue(Convert.ToDouble(columns[i * 2 + 1], CultureInfo.InvariantCulture));
					}
				}
			}
			// Convert copies the accumulated values into a new array, so clearing the legacy
			// objects for the next CSV leaves waveforms already returned untouched.
			return waves.Select(w => w.Convert()).ToArray();
		}
	}
}
