using Zensalor.Core.Drawing;
using Zensalor.Core.Hardware;

namespace Zensalor.Core.Hardware
{
	/// <summary>
	/// An interface where images can originate from
	/// </summary>
	public abstract class ImageSource : ObservableObject
	{
		/// <summary>
		/// The background image
		/// </summary>
		protected Frame _background;

		/// <summary>
		/// The maximum number of regions this camera supports, 0 if unsupported
		/// </summary>
		protected int _maxNumberOfRegions;

		private IReadOnlyList<Rectangle> _regions;

		private string _name;
		private bool _reverseX;
		private bool _reverseY;
		private bool _captureOnStart;
		private bool _canEditSettings;
		private bool _canEditResolution;
		private ImageSensor _sensor;
		private CalibrationProvider _calibrationProvider;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ImageSource()
		{
			_captureOnStart = true;
			_regions = Array.Empty<Rectangle>();
			_name = "";
			// Placeholder sensor so Resolution, FrameSize and Background work before a device
			// assigns a real one.
			_sensor = new ImageSensor("none", 16, 0, 0, 1, 1, 1, 1, 1);
			// Stream must exist before Name, Sensor or Regions are set, since their setters write
			// through to it.
			Stream = new ImageStream();
		}

		/// <summary>
		/// Returns the maximum image resolution
		/// </summary>
		public Size Resolution =>
			new(Sensor.MaxWidth, Sensor.MaxHeight);

		/// <summary>
		/// Name of the detector
		/// </summary>
		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				// Keeps the stream's name in step with the source name.
				Stream.Name = _name;
				OnPropertyChanged(nameof(Name));
			}
		}


		/// <summary>
		/// Image stream associated with the image source
		/// </summary>
		public ImageStream Stream { get; protected set; }

		/// <summary>
		/// Camera sensor properties, not writable by the client
		/// </summary>
		public ImageSensor Sensor
		{
			get => _sensor;
			protected set
			{
				_sensor = value;
				// A background sized for the old sensor no longer fits, so it is dropped and
				// rebuilt lazily from the new dimensions.
				_background = null;
				// The bit depth goes first, as setting the resolution rebuilds the stream's empty
				// frames at the stream's bit depth.
				Stream.BitDepth = _sensor.BitDepth;
				Stream.Resolution = _sensor.Resolution;
				OnPropertyChanged(nameof(Resolution));
				OnPropertyChanged(nameof(IsCalibrated));
			}
		}

		/// <summary>
		/// Current regions of the camera
		/// </summary>
		public IReadOnlyList<Rectangle> Regions
		{
			get => _regions;
			protected set
			{
				_regions = value;
				// Resolution is reset before the mask so the mask is applied against the full
				// sensor size.
				Stream.Resolution = _sensor.Resolution;
				Stream.SetMask(_regions);
				OnPropertyChanged(nameof(Regions));
			}
		}

		/// <summary>
		/// If enabled, the image source reverses the X/horizontal axis of the image.
		/// </summary>
		public virtual bool ReverseX
		{
			get => _reverseX;
			set
			{
				_reverseX = value;
				OnPropertyChanged(nameof(ReverseX));
			}
		}
		/// <summary>
		/// If enabled, the image source reverses the Y/vertical axis of the image.
		/// </summary>
		public virtual bool ReverseY
		{
			get => _reverseY;
			set
			{
				_reverseY = value;
				OnPropertyChanged(nameof(ReverseY));
			}
		}


		/// <summary>
		/// Gets the size of the image in bytes. Used to reserve enough memory for image acquisition.
		/// </summary>
		public int FrameSize => Sensor.MaxWidth * Sensor.MaxHeight * 2;


		/// <summary>
		/// whether the camera is calibrated
		/// </summary>
		public bool IsCalibrated => _calibrationProvider?.HasCalibration() == true;

		public bool CaptureBackgroundOnStart
		{
			get => _captureOnStart;
			set
			{
				_captureOnStart = value;
				OnPropertyChanged(nameof(CaptureBackgroundOnStart));
			}
		}

		public Frame Background
		{
			// Defaults to an empty frame of full sensor size when none was set or the sensor
			// changed.
			get => _background ??= new EmptyFrame(Sensor.MaxWidth, Sensor.MaxHeight, Sensor.BitDepth);
			protected set
			{
				// Only full-sensor frames are accepted, whatever regions are active.
				if (value.Width != Sensor.MaxWidth || value.Height != Sensor.MaxHeight)
				{
					throw new InvalidOperationException($"Image must have dimensions of {Sensor.MaxWidth}x{Sensor.MaxHeight}.");
				}

				_background = value;
				Stream.SetBackgroundFrame(_background);
				OnPropertyChanged(nameof(Background));
			}
		}

		/// <summary>
		/// Whether the camera properties can be modified.
		/// </summary>
		public bool CanEditSettings
		{
			get => _canEditSettings;
			set
			{
				_canEditSettings = value;
				OnPropertyChanged(nameof(CanEditSettings));
			}
		}

		/// <summary>
		/// Whether the resolution can be modified.
		/// </summary>
		public bool CanEditResolution
		{
			get => _canEditResolution;
			set
			{
				_canEditResolution = value;
				OnPropertyChanged(nameof(CanEditResolution));
			}
		}

		public void LoadCalibration(string storagePath)
		{
			// Calibration stays unavailable, and SetCalibration does nothing, until this has been
			// called.
			_calibrationProvider = new CalibrationProvider(this, storagePath);
		}

		public void SetCalibration(CalibrationInfo calInfo)
		{
			_calibrationProvider?.SaveCalibration(calInfo);
		}

		/// <summary>
		/// Falls back to a default calibration when none was loaded.
		/// </summary>
		public CalibrationInfo GetCalibration() => _calibrationProvider?.GetCalibration() ?? new CalibrationInfo();

		/// <summary>
		/// Uses all sensors.
		/// </summary>
		public void SetFullSize()
		{
			Regions = new[] { new Rectangle(0, 0, Sensor.MaxWidth, Sensor.MaxHeight) };
			OnRegionChange();
		}

		/// <summary>
		/// Region of Interest (ROI), Region on the sensor that is being used
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		public void SetRegion(int x, int y, int width, int height)
		{
			SetRegions(new[] { new Rectangle(x, y, width, height) });
		}

		/// <summary>
		/// Mutliple regions of interest
		/// </summary>
		/// <param name="rectangles"></param>
		public void SetRegions(IReadOnlyList<Rectangle> rectangles)
		{
			// A zero maximum means the device has no region support, checked before the argument
			// itself.
			if (_maxNumberOfRegions == 0)
			{
				throw new InvalidOperationException("Device does not support regions.");
			}

			if (rectangles is null)
			{
				throw new ArgumentNullException(nameof(rectangles));
			}
			if (rectangles.Count > _maxNumberOfRegions)
			{
				throw new ArgumentException($"Device does not support more than {_maxNumberOfRegions} region.");
			}
			if (rectangles.Count == 0)
			{
				throw new ArgumentException("Must speficiy at least 1 region.");
			}

			// Regions must lie inside the full sensor, not inside the current regions.
			var window = new Rectangle(0, 0, Sensor.MaxWidth, Sensor.MaxHeight);
			var newRegions = new List<Rectangle>();
			foreach (var rect in rectangles)
			{
				if (rect.X < 0 || rect.Y < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(rect), "Region offset cannot be negative.");
				}
				if (rect.X + rect.Width > window.Width || rect.Y + rect.Height > window.Height)
				{
					throw new ArgumentOutOfRangeException(nameof(rect), "Region is out of bounds.");
				}

				// Width, height and offsets must match the sensor's step sizes; e.g. with
				// WidthStep 4, a width of 100 passes and 102 fails.
				if (rect.Width % Sensor.WidthStep != 0)
				{
					throw new ArgumentException($"Region width must be a multiple of {Sensor.WidthStep}.");
				}

				if (rect.Height % Sensor.HeightStep != 0)
				{
					throw new ArgumentException($"Region height must be a multiple of {Sensor.HeightStep}.");
				}

				if (rect.X % Sensor.OffsetStepX != 0)
				{
					throw new ArgumentException($"Region offset (x) must be a multiple of {Sensor.OffsetStepX}.");
				}

				if (rect.Y % Sensor.OffsetStepY != 0)
				{
					throw new ArgumentException($"Region offset (y) must be a multiple of {Sensor.OffsetStepY}.");
				}

				// Each rectangle intersects itself, so a count above one means it overlaps another
				// region.
				int intersections = 0;
				foreach (var rectangle in rectangles)
				{
					if (rect.IntersectsWith(rectangle))
					{
						intersections++;
					}
				}
				if (intersections > 1)
				{
					throw new ArgumentException("Two or more regions are intersecting.");
				}

				newRegions.Add(rect);
			}

			// Regions are only replaced after every rectangle has passed validation.
			Regions = newRegions;
			OnRegionChange();
		}

		public void SetBackgroundImage(ushort[] pixels)
		{
			// Pixel count must equal MaxWidth * MaxHeight, e.g. 1024x1024 needs 1048576 values.
			if (pixels.Length != Sensor.MaxWidth*Sensor.MaxHeight)
			{
				throw new InvalidOperationException($"Image must have dimensions of {Sensor.MaxWidth}x{Sensor.MaxHeight}.");
			}
			Background = new Frame(pixels, Sensor.BitDepth, Sensor.MaxWidth, Sensor.MaxHeight);
		}

		/// <summary>
		/// Hook for derived sources to push new regions to the device.
		/// </summary>
		protected virtual void OnRegionChange()
		{ }

	}
}
