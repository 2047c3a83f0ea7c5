/*
 * Base for any source of frames. Each instance gets a Guid and a running index, and subclasses
 * assign the ImageSensor. The class also manages readout regions and a background image sized to
 * the sensor's binned maximum. SetFullSize and SetRegions store the new rectangles in Regions and
 * then call the OnRegionChange hook so subclasses can react; SetRegions first validates them
 * against Sensor.MaxWidth, MaxHeight and the sensor's step rules. Sensor must be assigned before
 * any size-dependent member is used, otherwise those members dereference null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zensalor.Core
{
    public abstract class ImageSource : ObservableObject
    {
        /// <summary>
        /// Shared by all instances; each constructor pre-increments it, so the first Index is 1.
        /// </summary>
        private static int _counter;

        /// <summary>
        /// Set by subclasses. A value of 0 makes SetRegions throw; otherwise it caps how many
        /// regions one call may pass.
        /// </summary>
        protected int _maxNumberOfRegions;

        IReadOnlyList<Rectangle> _regions;

        string _name;

        bool _reverseX;
        bool _reverseY;

        ushort[] _backgroundImage;

        bool _captureOnStart;

        bool _canEditSettings;
        bool _canEditResolution;

        public ImageSource()
        {
            Index = ++_counter;

            _captureOnStart = true;

            Id = Guid.NewGuid();
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public Guid Id { get; }

        public int Index { get; }

        public ImageSensor Sensor { get; protected set; }

        public bool CaptureBackgroundOnStart
        {
            get { return _captureOnStart; }
            set
            {
                _captureOnStart = value;
                OnPropertyChanged(nameof(CaptureBackgroundOnStart));
            }
        }


        public ushort[] BackgroundImage
        {
            get
            {
                // Allocated lazily on first read as a zero-filled MaxWidth*MaxHeight buffer; the
                // array keeps that size even if binning changes later.
                if (_backgroundImage == null)
                    _backgroundImage = new ushort[this.Sensor.MaxWidth * this.Sensor.MaxHeight];
                return _backgroundImage;
            }
            set
            {
                // Stores the array as given; SetBackgroundImage is the path that checks its
                // length.
                _backgroundImage = value;
                OnPropertyChanged(nameof(BackgroundImage));
            }
        }

        public virtual bool ReverseX
        {
            get { return _reverseX; }
            set
            {
                _reverseX = value;
                OnPropertyChanged(nameof(ReverseX));
            }
        }

        public virtual bool ReverseY
        {
            get { return _reverseY; }
            set
            {
                _reverseY = value;
                OnPropertyChanged(nameof(ReverseY));
            }
        }

        /// <summary>
        /// Bytes per full frame at two bytes per ushort pixel; for example, 1024x1024 gives
        /// 2097152.
        /// </summary>
        public int FrameSize => this.Sensor.MaxWidth * this.Sensor.MaxHeight * 2;

        public double PixelSize { get; set; }

        public bool CanEditSettings
        {
            get { return _canEditSettings; }
            set
            {
                _canEditSettings = value;
                OnPropertyChanged(nameof(CanEditSettings));
            }
        }

        public bool CanEditResolution
        {
            get { return _canEditResolution; }
            set
            {
                _canEditResolution = value;
                OnPropertyChanged(nameof(CanEditResolution));
            }
        }

        public IReadOnlyList<Rectangle> Regions
        {
            get { return _regions; }
            protected set { _regions = value; OnPropertyChanged(nameof(Regions)); }
        }

        public void SetFullSize()
        {
            // Skips the region-count check, so this works even when _maxNumberOfRegions is 0.
            Regions = new Rectangle[] { new Rectangle(0, 0, this.Sensor.MaxWidth, this.Sensor.MaxHeight) };
            OnRegionChange();
        }

        public void SetRegion(int x, int y, int width, int height)
        {
            SetRegions(new Rectangle[] { new Rectangle(x, y, width, height) });
        }

        public void SetRegions(IReadOnlyList<Rectangle> rectangles)
        {
            // check max number
            if (_maxNumberOfRegions == 0)
                throw new InvalidOperationException("Device does not support regions.");
            // Every check runs before any state changes, so a call that throws leaves Regions as
            // it was.
            if (rectangles == null)
                throw new ArgumentNullException(nameof(rectangles));
            if (rectangles.Count > _maxNumberOfRegions)
                throw new ArgumentException($"Device does not support more than {_maxNumberOfRegions} region.");
            if (rectangles.Count == 0)
                throw new ArgumentException("Must speficiy at least 1 region.");

            // check bounds
            var sensorSize = new Rectangle(0, 0, this.Sensor.MaxWidth, this.Sensor.MaxHeight);
            // Rectangles are copied into a new list, so later changes to the caller's list do not
            // affect Regions.
            var list = new List<Rectangle>();
            foreach (Rectangle region in rectangles)
            {
                if (region.X < 0 || region.Y < 0)
                    throw new ArgumentOutOfRangeException(nameof(rectangles), "Region offset cannot be negative.  Origin (0,0) is at top left corner.");

                // Bounds use the binned maximum. For example, with MaxWidth 1024, a region at X
                // 1000 with width 32 ends at 1032 and is rejected.
                if ((region.X + region.Width > sensorSize.Width)
                    || (region.Y + region.Height > sensorSize.Height))
                    throw new ArgumentOutOfRangeException(nameof(rectangles), "Region is out of bounds.");

                // check for valid width and height
                if (region.Width % this.Sensor.WidthStep != 0)
                    throw new ArgumentException("Invalid region width. It must be a multiple of WidthStep.");

                if (region.Height % this.Sensor.HeightStep != 0)
                    throw new ArgumentException("Invalid region height. It must be a multiple of HeightStep.");

                // check for valid offsets
                if (region.X % this.Sensor.OffsetStepX != 0)
                    throw new ArgumentException("Invalid region offset (x). It must be a multiple of OffsetStepX.");

                if (region.Y % this.Sensor.OffsetStepY != 0)
                    throw new ArgumentException("Invalid region offset (y). It must be a multiple of OffsetStepY.");

                // A region normally intersects itself, so one hit is expected. A second hit means
                // an overlap, and an exact duplicate rectangle in the list also produces a second
                // hit.
                int counter = 0;
                foreach (var otherRegion in rectangles)
                    if (region.IntersectsWith(otherRegion))
                        counter++;

                if (counter > 1)
                    throw new ArgumentException("Two or more regions are intersecting.");

                list.Add(region);
            }

            // Setting Regions raises its change notification before OnRegionChange runs.
            Regions = list;
            OnRegionChange();
        }

        public void SetBackgroundImage(ushort[] pixels)
        {
            // Length must equal MaxWidth*MaxHeight at the current binning.
            if (pixels.Length != this.Sensor.MaxWidth * this.Sensor.MaxHeight)
                throw new InvalidOperationException($"Image must have dimensions of {this.Sensor.MaxWidth}x{this.Sensor.MaxHeight}.");
            this.BackgroundImage = pixels;
        }

        /// <summary>
        /// Hook called after Regions is replaced; the base implementation does nothing.
        /// </summary>
        protected virtual void OnRegionChange()
        { }
    }
}
