/*
 * Holds one experiment's data: image sequences and analog waveforms, plus a name, comment, tags, a
 * log and an aggregated unsaved-changes flag. Callers add or insert sequences and waveforms, and
 * the dataset subscribes to each item's PropertyChanged. When a child reports UnsavedChangesExist,
 * the dataset re-raises its own notification, so bindings on the dataset stay current. Members
 * marked XmlIgnore are left out when DataSetWriter serializes the object into its index file. The
 * serializer uses the parameterless constructor, and new datasets come from CreateNew.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Zensalor.Core;
using Zensalor.Core.Services;
using Zensalor.Framework.IO;

namespace Zensalor.Framework.Data
{
	/// <summary>
	/// Represents un/flushed data set from an experiment. 
	/// </summary>
	[XmlInclude(typeof(Tag))]
	public class DataSet : ObservableObject, IDisposable, IDataSet
	{
		private bool _unsavedChangesExist;
		private string _name;
		private string _saveFolder;
		private string _comment;
		private bool _acquisitionDone;
		private ImageFormats _imageFormat;

		/// <summary>
		/// Only this class changes the collection. Outside code sees it through the read-only
		/// ImageSequences wrapper and must go through Add, Insert or Remove, so item subscriptions
		/// stay in step with the items.
		/// </summary>
		private readonly ObservableCollection<ImageSequence> _images;
		private List<Tag> _tags;


		/// <summary>
		/// Throws for a null or empty name or folder. It starts with the unsaved flag set and a new
		/// Id, because a fresh dataset has never been written.
		/// </summary>
		private DataSet(string name, string saveFolder)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));
			if (string.IsNullOrEmpty(saveFolder))
				throw new ArgumentNullException(nameof(saveFolder));

			Name = name;
			SaveFolder = saveFolder;
			DateCreated = DateTime.Now;

			// Init collections
			_images = new ObservableCollection<ImageSequence>();
			ImageSequences = new ReadOnlyObservableCollection<ImageSequence>(_images);

			Waveforms = new List<Waveform>();

			FileList = new List<string>();

			_unsavedChangesExist = true;

			Id = Guid.NewGuid();
			Log = new List<string>();

			Tags = new List<Tag>();
		}

		/// <summary>
		/// Constructor used for serialization
		/// </summary>
		private DataSet()
		{
			// Init collections
			_images = new ObservableCollection<ImageSequence>();
			ImageSequences = new ReadOnlyObservableCollection<ImageSequence>(_images);

			Waveforms = new List<Waveform>();
			
			Log = new List<string>();

			Tags = new List<Tag>();
		}

		public static DataSet CreateNew(string name, string saveFolder)
		{
			return new DataSet(name, saveFolder);
		}

		public DateTime DateCreated { get; set; }
		public Guid Id { get; set; }
		public string Name
		{
			get => _name;
			set
			{
				if (value == _name) return;
				_name = value;
				// Renaming marks the dataset unsaved. Comment and Tags do not set this flag in
				// their setters.
				UnsavedChangesExist = true;
				OnPropertyChanged();
			}
		}

		[XmlIgnore]
		public string FilePath { get; set; }

		public bool AcquisitionDone
		{
			get => _acquisitionDone;
			set
			{
				if (value == _acquisitionDone) return;
				_acquisitionDone = value;
				// The size is recomputed before listeners are notified, so handlers of this change
				// already see the new DataSize.
				UpdateDataSize();
				OnPropertyChanged();
			}
		}

		public List<string> FileList { get; set; }

		[XmlIgnore]
		public ReadOnlyObservableCollection<ImageSequence> ImageSequences { get; }
		public ImageFormats ImageFormat
		{
			get => _imageFormat;
			set
			{
				if (value == _imageFormat) return;
				_imageFormat = value;
				OnPropertyChanged();
			}
		}

		public List<Waveform> Waveforms { get; }

		public string Comment
		{
			get => _comment;
			set
			{
				_comment = value;
				OnPropertyChanged();
			}
		}

		public Range<double> SelectedTimeRange { get; set; }

		public ulong DataSize { get; set; }

		public List<string> Log { get; set; }
		public List<Tag> Tags
		{
			get => _tags;
			set
			{
				_tags = value;
				OnPropertyChanged();
			}
		}

		[XmlIgnore]
		public bool UnsavedChangesExist
		{
			// Returns true if the dataset's own flag is set or any image sequence reports unsaved
			// changes. Waveforms are not checked here.
			get
			{
				bool imagesModified = false;
				foreach (var sequence in ImageSequences)
				{
					if (sequence.UnsavedChangesExist)
						imagesModified = true;
				}

				return _unsavedChangesExist || imagesModified;
			}
			set
			{
				// Setting false clears only the dataset's own flag. The getter still returns true
				// while a sequence has its own flag set, so DataSetWriter clears each sequence's
				// flag during saving.
				_unsavedChangesExist = value;
				OnPropertyChanged();
			}
		}

		[XmlIgnore]
		public string SaveFolder
		{
			get => _saveFolder;
			set
			{
				_saveFolder = value;
				OnPropertyChanged();
			}
		}

		[XmlIgnore]
		public bool IsReadOnly { get; set; }

		public ulong GetSize()
		{
			return DataSize;
		}

		/// <summary>
		/// Adds a log message with current time. 
		/// </summary>
		/// <param name="msg">Log message</param>
		public void AddLogMessage(string msg)
		{
			Log.Add(DateTime.Now.ToString() + " - " + msg);
			OnPropertyChanged(nameof(Log));

			UnsavedChangesExist = true;
		}

		/// <summary>
		/// Performs a weighted average operation on the dataset.
		/// newDataset = (dataSet + this * n) / (n + 1)
		/// </summary>
		/// <param name="dataSet">Dataset to average it with</param>
		public void Average(DataSet dataSet)
		{
			// Both datasets must match item-for-item by position: sequence i is averaged with
			// sequence i, and waveform i with waveform i. The counts are checked before anything
			// is changed.
			if (dataSet.ImageSequences.Count != ImageSequences.Count)
				throw new InvalidOperationException("Datasets must have the same number of images to average!");

			if (dataSet.Waveforms.Count != Waveforms.Count)
				throw new InvalidOperationException("Datasets must have the same number of waveforms to average!");

			for (var i = 0; i < ImageSequences.Count; i++)
			{
				ImageSequences[i].Average(dataSet.ImageSequences[i]);
				ImageSequences[i].AcquisitionDone = true;
			}
				
			for (var i = 0; i < Waveforms.Count; i++)
			{
				Waveforms[i].Average(dataSet.Waveforms[i]);
			}

			UnsavedChangesExist = true;
		}

		/// <summary>
		/// Add a new data object to the dataset. Only <see cref="ImageSequence"/> and <see cref="Waveform"/> types are supported.
		/// </summary>
		/// <param name="data"></param>
		public void Add(IData data)
		{
			if (data == null)
				return;

			// The collections are changed on the application's dispatcher thread, so
			// collection-changed notifications reach WPF bindings on the UI thread even when Add
			// is called from an acquisition thread.
			Application.Current.Dispatcher.Invoke(() =>
			{
				switch (data)
				{
					case ImageSequence sequence:
						_images.Add(sequence);
						break;
					case Waveform waveform:
						Waveforms.Add(waveform);
						break;
				}

				// Any IModifiable is subscribed, even one that is neither an ImageSequence nor a
				// Waveform and so is not stored.
				if (data is IModifiable modifiable)
					modifiable.PropertyChanged += Data_PropertyChanged;
			});

			// A null argument returns early, so the unsaved flag is set only when something was
			// passed.
			UnsavedChangesExist = true;
		}

		/// <summary>
		/// Disposes all resources used (Image sequences and Waveforms)
		/// </summary>
		public void Dispose()
		{
			try
			{
				foreach (var imageSequence in ImageSequences)
				{
					imageSequence.Dispose();
				}
				_images.Clear();
				Waveforms.Clear();
			}
			finally
			{
				// The collection is forced in the finally block, so it runs even if disposing a
				// sequence throws partway through the loop.
				GC.Collect();
			}
		}

		public void Remove(ImageSequence sequence)
		{
			_images.Remove(sequence);
			sequence.PropertyChanged -= Data_PropertyChanged;

			UnsavedChangesExist = true;
		}

		public void Insert(int index, ImageSequence sequence)
		{
			_images.Insert(index, sequence);
			sequence.PropertyChanged += Data_PropertyChanged;

			UnsavedChangesExist = true;
		}

		private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Children's property names are matched as literal strings, so a child must raise
			// exactly "UnsavedChangesExist" for the dataset to re-notify.
			if (e.PropertyName == "UnsavedChangesExist")
			{
				OnPropertyChanged(nameof(UnsavedChangesExist));
			}
			else if (e.PropertyName == "FilePath")
			{
				UpdateFilePaths();
			}
		}

		/// <summary>
		/// Sums the reported sizes of all sequences and waveforms. For example, sequences of 1,000
		/// and 2,000 bytes plus a 500-byte waveform give DataSize 3,500.
		/// </summary>
		private void UpdateDataSize()
		{
			// Recalculate total size
			ulong total = 0;
			foreach (var image in ImageSequences)
			{
				total += image.GetSize();
			}
			foreach (var wave in Waveforms)
			{
				total += wave.GetSize();
			}
			DataSize = total;
			OnPropertyChanged(nameof(DataSize));
		}

		private void UpdateFilePaths()
		{
		}
	}
}
