/*
 * Edits and saves a DataSet. Name, folder, comment, tags and image format are copied into this
 * object so a UI can edit and validate them through IDataErrorInfo, and the dataset is not changed
 * until Save. Save writes those values back, then writes the image sequences, the waveform CSV
 * files and finally an XML index (.bvx) of the dataset. The index comes last because it serializes
 * the FileList that the earlier steps fill. When asked, the written files are then marked
 * read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Zensalor.Core;
using Zensalor.Core.Services;
using Zensalor.Framework.IO;

namespace Zensalor.Framework.Data
{
	public class DataSetWriter : ObservableObject, IDataErrorInfo, IDisposable
	{
		private DataSet _dataset;
		/// <summary>
		/// Names checked by IsValid. A subclass can add entries here and validate them in
		/// GetCustomValidationError.
		/// </summary>
		protected List<string> ValidatedProperties = new List<string>() { "Name", "SaveFolder" };
		private readonly ILogger _log;
		private string _statusMsg;

		public DataSetWriter(DataSet dataset, ILogger log = null)
		{
			_dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));

			_log = log;

			Name = _dataset.Name;
			SaveFolder = _dataset.SaveFolder;
			Comment = _dataset.Comment;
			ImageFormat = dataset.ImageFormat;

			// A new collection, so adding or removing tags in the editor does not touch the
			// dataset's list before Save. The tag objects themselves are shared.
			Tags = new ObservableCollection<Tag>();

			foreach (var tag in _dataset.Tags)
			{
				Tags.Add(tag);
			}
		}

		public string Name { get; set; }
		public string SaveFolder { get; set; }
		public string Comment { get; set; }
		public ObservableCollection<Tag> Tags { get; set; }
		public ImageFormats ImageFormat { get; set; }

		public string StatusMsg
		{
			get => _statusMsg;
			set
			{
				_statusMsg = value;
				OnPropertyChanged(nameof(StatusMsg));
			}
		}

		#region Error Validation
		string IDataErrorInfo.Error => null;

		string IDataErrorInfo.this[string propertyName]
		{
			get => GetValidationError(propertyName);
		}

		/// <summary>
		/// Valid only if every name in ValidatedProperties yields no error, so it reports the same
		/// errors the UI sees per property.
		/// </summary>
		public bool IsValid
		{
			get
			{
				foreach (string property in ValidatedProperties)
					if (GetValidationError(property) != null)
						return false;

				return true;
			}
		}

		protected string GetValidationError(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(Name):
					return ValidateName();
				case nameof(SaveFolder):
					return ValidateSaveFolder();
				default:
					return GetCustomValidationError(propertyName);
			}
		}

		protected virtual string GetCustomValidationError(string propertyName)
		{
			return null;
		}

		private string ValidateName()
		{
			if (String.IsNullOrWhiteSpace(Name) || Name == String.Empty)
				return "Name cannot be empty";

			// Builds a regex character class from the platform's invalid file-name and path
			// characters. A name such as "run/1" matches on Windows because '/' is an invalid
			// file-name character.
			var invalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
			var regexString = string.Format("[{0}]", Regex.Escape(invalidChars));
			var validateFileName = new Regex(regexString);
			if (validateFileName.IsMatch(Name))
			{
				return "Name contains invalid characters!";
			}

			return null;
		}

		private string ValidateSaveFolder()
		{
			var invalidChars = new string(System.IO.Path.GetInvalidPathChars()) + new string(System.IO.Path.GetInvalidPathChars());
			var regexString = string.Format("[{0}]", Regex.Escape(invalidChars));
			var validateFileName = new Regex(regexString);
			if (validateFileName.IsMatch(SaveFolder))
			{
				return "Path contains invalid characters!";
			}
			// The folder must already exist. Validation does not create it.
			if (!Directory.Exists(SaveFolder))
			{
				return "Directory does not exists!";
			}

			return null;
		}
		#endregion

		#region Save

		public void Save(bool setReadOnlyFlag, IProgress<ProgressInfo> progress = null, CancellationToken cancelToken = new CancellationToken())
		{
			// Refuses only when a read-only dataset would be written back to the same folder and
			// name. Saving it under a new name or folder is allowed and produces a copy.
			if (_dataset.IsReadOnly && Path.Combine(_dataset.SaveFolder, _dataset.Name) == Path.Combine(SaveFolder, Name))
				throw new InvalidOperationException("Data is read-only!");

			_dataset.Name = Name;
			_dataset.SaveFolder = SaveFolder;
			_dataset.Comment = Comment;
			_dataset.Tags = Tags.ToList();

			// The list is rebuilt from scratch on each save, so it names only the files written or
			// kept this time.
			_dataset.FileList.Clear();

			// Every output name starts from this path. For example, folder "C:\data" and name
			// "exp1" give "C:\data\exp1_<sequence>.tif" for TIFF and "C:\data\exp1.bvx" for the
			// index.
			var basePath = Path.Combine(_dataset.SaveFolder, _dataset.Name);

			// Save images
			SaveImages(_dataset, basePath, progress, cancelToken);

			// Save analog data
			SaveWaveforms(_dataset, basePath);

			// Create index file
			SaveIndex(setReadOnlyFlag, _dataset, basePath);

			// Clear changes flag
			_dataset.UnsavedChangesExist = false;

			// The index file is not in FileList, so SaveIndex marks it read-only on its own. This
			// loop covers the image and waveform files that were recorded.
			if (setReadOnlyFlag)
			{
				// set to read only
				foreach (var file in _dataset.FileList)
				{
					SetFileToReadOnly(Path.Combine(_dataset.SaveFolder, file));
				}
				_dataset.IsReadOnly = true;
			}
			else
				_dataset.IsReadOnly = false;
		}

		/// <summary>
		/// Skips names already listed, so a file reported more than once is recorded once.
		/// </summary>
		private void AddFileName(DataSet dataset, string fileName)
		{
			if (!dataset.FileList.Contains(fileName))
				dataset.FileList.Add(fileName);
		}

		/// <summary>
		/// Saves data into file format specified in <see cref="ImageFormat"/> property.
		/// </summary>
		/// <param name="dataset"></param>
		/// <param name="basePath"></param>
		/// <param name="progress"></param>
		/// <param name="cancelToken"></param>
		private void SaveImages(DataSet dataset, string basePath, IProgress<ProgressInfo> progress, CancellationToken cancelToken)
		{
			foreach (var imageSequence in dataset.ImageSequences)
			{
				imageSequence.Metadata.Comment = _dataset.Comment;

				IImageSequenceWriter writer;
				// Any format other than Tiff or Gsd falls back to the raw writer. The Gsd writer
				// also receives the dataset's waveforms.
				switch (ImageFormat)
				{
					case ImageFormats.Tiff:
						writer = new TiffWriter(basePath + "_" + imageSequence.Name + ".tif");
						break;
					case ImageFormats.Gsd:
						writer = new GsdWriter(basePath + "_" + imageSequence.Name + ".gsd", dataset.Waveforms);
						break;
					default:
						writer = new RawWriter(basePath + "_" + imageSequence.Name + ".raw", 3);
						break;
				}

				StatusMsg = "Saving " + imageSequence.Name + "...";

				// check if sequence can be copied without conversions: its backing file must already
				// be in the save folder, or it is written out like any other sequence
				if (imageSequence is VirtualImageSequence srcSeq && ImageFormat == dataset.ImageFormat
					&& Path.GetFullPath(srcSeq.FilePath) == Path.GetFullPath(Path.Combine(dataset.SaveFolder, srcSeq.FileName)))
				{
					AddFileName(dataset, srcSeq.FileName);
				}
				else
				{
					_log?.Info($"Writing {imageSequence.Name}... ({ImageFormat})");

					// The writer reports the file names it produced, and each is recorded in
					// FileList for the index and the read-only step.
					foreach (var fileName in writer.Save(imageSequence, progress, cancelToken))
					{
						AddFileName(dataset, fileName);
					}
				}

				imageSequence.UnsavedChangesExist = false;
			}

			// Recorded only after all sequences are written, so the next save knows the on-disk
			// format.
			dataset.ImageFormat = ImageFormat;
		}

		/// <summary>
		/// Writes nothing when there are no waveforms.
		/// </summary>
		private void SaveWaveforms(DataSet dataset, string basePath)
		{
			if (dataset.Waveforms.Count > 0)
			{
				StatusMsg = "Saving analog data...";

				var writer = new CsvWriter();
				var fileName = basePath + "_waveforms.csv";

				_log?.Info($"Writing {fileName}...");
				writer.WriteWaveforms(fileName, dataset.Waveforms, CsvFormat.Double);

				AddFileName(dataset, Path.GetFileName(fileName));

				// Also write .csv in original format (using integers). 
				var fileIntName = basePath + "_waveforms[BV ANA].csv";

				_log?.Info($"Writing {fileIntName}...");
				writer.WriteWaveforms(fileIntName, dataset.Waveforms, CsvFormat.Int16);
			}
		}


		private void SaveIndex(bool setReadOnlyFlag, DataSet dataset, string basePath)
		{
			string fileName = basePath + ".bvx";

			// Write index
			_log?.Info($"Writing {fileName}...");

			using (var indexFile = File.Create(fileName))
			{
				// Serializes the whole DataSet, including FileList, Log and Tags. Members marked
				// XmlIgnore, such as ImageSequences and SaveFolder, are left out of the index.
				var serializer = new XmlSerializer(typeof(DataSet));
				serializer.Serialize(indexFile, _dataset);
			}

			if (setReadOnlyFlag)
				SetFileToReadOnly(fileName);

			// Optional: Write summary
			if (ImageFormat == ImageFormats.Gsd)
			{
				WriteSummary(basePath + ".txt");
			}
		}

		private void SetFileToReadOnly(string filePath)
		{
			var fileInfo = new FileInfo(filePath);
			fileInfo.IsReadOnly = true;
		}

		/// <summary>
		/// Writes a summary of the dataset in text format.  
		/// </summary>
		/// <param name="filePath"></param>
		private void WriteSummary(string filePath)
		{
			_log?.Info($"Writing {filePath}...");

			var summary = new StringBuilder();

			summary.AppendLine("Date created : " + _dataset.DateCreated);
			summary.AppendLine("Image sequences : " + _dataset.ImageSequences.Count);
			summary.AppendLine("Analog waveforms : " + _dataset.Waveforms.Count);
			// The "0,0." format prints group separators with no decimals; 1234567 appears as
			// "1,234,567" under an English culture.
			summary.AppendLine("Total data size : " + _dataset.DataSize.ToString("0,0.") + " bytes");
			summary.AppendLine();

			summary.AppendLine("--------------------");
			summary.AppendLine("Dataset files");
			summary.AppendLine("--------------------");
			foreach (var name in _dataset.FileList)
			{
				summary.AppendLine(name);
			}

			summary.AppendLine();

			summary.AppendLine("--------------------");
			summary.AppendLine("Comment");
			summary.AppendLine("--------------------");
			summary.AppendLine(_dataset.Comment);

			summary.AppendLine();

			summary.AppendLine("--------------------");
			summary.AppendLine("Tags");
			summary.AppendLine("--------------------");
			for (var i = 0; i < _dataset.Tags.Count; i++)
			{
				summary.AppendLine(_dataset.Tags[i].Name);
			}

			summary.AppendLine("--------------------");
			summary.AppendLine("Log");
			summary.AppendLine("--------------------");
			for (var i = 0; i < _dataset.Log.Count; i++)
			{
				summary.AppendLine(_dataset.Log[i]);
			}

			File.WriteAllText(filePath, summary.ToString());
		}

		#endregion

		#region IDisposable
		/// <summary>
		/// Drops only the reference. The dataset itself is not disposed, because its owner keeps
		/// using it.
		/// </summary>
		public void Dispose()
		{
			_dataset = null;
		}
		#endregion
	}
}
