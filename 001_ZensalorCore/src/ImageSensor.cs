/*
 * Describes a sensor's fixed geometry and step constraints, plus a binning factor whose changes
 * shrink the usable width and height. ImageSource reads MaxWidth, MaxHeight and the step values to
 * validate regions and background images.
 */
using System;

namespace Zensalor.Core
{
    public class ImageSensor : ObservableObject
    {
        readonly int _width;
        readonly int _height;
        int _binning;
        readonly int _maxBinning;

        /// <summary>
        /// Binning starts at 1, and maxBinning caps what the Binning setter accepts.
        /// </summary>
        public ImageSensor(string model, int bitDepth, int width, int height, int widthStep = 1, int heightStep = 1,
            int offsetStepX = 1, int offsetStepY = 1, int maxBinning = 1)
        {
            _width = width;
            _height = height;

            _binning = 1;
            _maxBinning = maxBinning;
            BitDepth = bitDepth;
            Model = model;
            WidthStep = widthStep;
            HeightStep = heightStep;
            OffsetStepX = offsetStepX;
            OffsetStepY = offsetStepY;
        }

        public string Model { get; }

        public int Binning
        {
            get { return _binning; }
            set
            {
                // Out-of-range values throw and leave the current binning unchanged.
                if (value < 1 || value > _maxBinning)
                    throw new ArgumentOutOfRangeException();

                _binning = value;
                this.OnPropertyChanged(nameof(Binning));
                // MaxWidth and MaxHeight are derived from binning, so their notifications are
                // raised as well.
                this.OnPropertyChanged(nameof(MaxWidth));
                this.OnPropertyChanged(nameof(MaxHeight));
            }
        }

        public int BitDepth { get; }

        public int MinWidth => 32;
        public int MinHeight => 32;

        /// <summary>
        /// The binned size is rounded down to a multiple of the step. For example, with width 1000,
        /// binning 3 and step 8: 1000/3 = 333, 333 % 8 = 5, so MaxWidth = 328.
        /// </summary>
        public int MaxWidth => _width / _binning - _width / _binning % WidthStep;
        public int MaxHeight => _height / _binning - _height / _binning % HeightStep;

        /// <summary>
        /// The size regions and backgrounds are validated against: MaxWidth x MaxHeight.
        /// </summary>
        public Drawing.Size Resolution => new(MaxWidth, MaxHeight);

        /// <summary>
        /// Raw unbinned dimensions, as passed to the constructor.
        /// </summary>
        public int Width => _width;
        public int Height => _height;

        public int WidthStep { get; }
        public int HeightStep { get; }

        public int OffsetStepX { get; }
        public int OffsetStepY { get; }
    }
}
