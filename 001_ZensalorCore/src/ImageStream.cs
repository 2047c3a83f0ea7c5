/*
 * Holds one image stream's current, reference and background frames plus a per-pixel byte mask,
 * all sized by Resolution. Changing Resolution replaces every frame with an empty one and the mask
 * with an all-255 array, so frames set earlier are dropped. Every frame passed in afterwards must
 * match the new width and height exactly. The first real frame given to SetFrame also becomes the
 * reference frame until one is set explicitly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zensalor.Core.Analysis;
using Zensalor.Core.Drawing;

namespace Zensalor.Core
{
    public class ImageStream : ObservableObject, IImageStream
    {
        /// <summary>
        /// Starts at zero size with 16-bit empty frames and a zero-length mask, so every frame of
        /// nonzero size is rejected by the size checks until Resolution is set.
        /// </summary>
        public ImageStream()
        {
            _name = "stream";
            Points = new ObservableCollection<Point2D>();
            Resolution = new Drawing.Size(0, 0);
            BitDepth = 16;

            var w = _resolution.Width;
            var h = _resolution.Height;

            _mask = new byte[w * h];
            _backgroundFrame = new EmptyFrame(0, 0, 16);
            _referenceFrame = new EmptyFrame(0, 0, 16);
            _frame = new EmptyFrame(0, 0, 16);
        }

        #region Properties

        public Drawing.Size Resolution
        {
            get => _resolution;

            set
            {
                // Setting the same size again keeps the existing frames and mask.
                if (value == _resolution) return;
                _resolution = value;
                // Frames and mask are rebuilt before the notification, so handlers already see
                // arrays of the new size.
                ResetFrames();
                ResetMask();
                OnPropertyChanged(nameof(Resolution));

            }
        }

        public int Width => Resolution.Width;

        public int Height => Resolution.Height;

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        /// <summary>
        /// Read by ResetFrames, so a changed depth only reaches the frames on the next reset or
        /// resolution change.
        /// </summary>
        public int BitDepth { get; internal set; }

        public Frame CurrentFrame
        {
            get => _frame;
            private set => SetField(ref _frame, value);
        }

        public Frame ReferenceFrame
        {
            get => _referenceFrame;
            private set => SetField(ref _referenceFrame, value);
        }

        public Frame BackgroundFrame
        {
            get => _backgroundFrame;
            private set => SetField(ref _backgroundFrame, value);
        }

        public byte[] Mask => _mask;

        public ObservableCollection<Point2D> Points { get; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Assigns the fields directly, so unlike the Set methods this raises no change
        /// notification for the three frames.
        /// </summary>
        public void ResetFrames()
        {
            var w = _resolution.Width;
            var h = _resolution.Height;
            _backgroundFrame = new EmptyFrame(w, h, BitDepth);
            _referenceFrame = new EmptyFrame(w, h, BitDepth);
            _frame = new EmptyFrame(w, h, BitDepth);
        }

        public void SetBackgroundFrame(Frame frame)
        {
            if (frame.Width != Resolution.Width || frame.Height != Resolution.Height)
                throw new ArgumentException("Monitor frame size is invalid!");
            BackgroundFrame = frame;
        }

        public void SetReferenceFrame(Frame frame)
        {
            if (frame.Width != Resolution.Width || frame.Height != Resolution.Height)
                throw new ArgumentException("Unexpected frame size.");
            ReferenceFrame = frame;
        }

        public void SetFrame(Frame frame)
        {
            if (frame.Width != Resolution.Width || frame.Height != Resolution.Height)
                throw new ArgumentException("Unexpected frame size.");
            // While the reference is still empty, the incoming frame is adopted through the field
            // without a ReferenceFrame notification; later calls leave the reference alone.
            if (_referenceFrame is EmptyFrame)
                _referenceFrame = frame;

            CurrentFrame = frame;
        }

        public void SetCurrentAsReferenceFrame()
        {
            // Stores the DeepCopy result, not the live current frame object.
            ReferenceFrame = _frame.DeepCopy();
        }

        /// <summary>
        /// Sets every pixel to 255, the value SetMask writes inside regions; SetMask with regions
        /// starts from 0 instead.
        /// </summary>
        public void ResetMask()
        {
            var w = _resolution.Width;
            var h = _resolution.Height;
            _mask = new byte[w * h];
            Array.Fill(_mask, (byte)255);
        }

        /// <summary>
        /// Coordinates are used as given, so each region must lie within Resolution; with width 4,
        /// a 2x1 region at X=1, Y=2 sets indices 9 and 10.
        /// </summary>
        public void SetMask(IReadOnlyList<Rectangle> regions)
        {
            Array.Clear(_mask);

            var w = _resolution.Width;
            foreach (var region in regions)
            {
                var y2 = region.Y + region.Height;
                var x2 = region.X + region.Width;
                for (var y = region.Y; y < y2; y++)
                {
                    for (var x = region.X; x < x2; x++)
                    {
                        _mask[y * w + x] = 255;
                    }
                }
            }
        }


        /// <summary>
        /// Copies into the existing array, so the caller's array is not kept and Mask keeps
        /// returning the same instance until the next ResetMask.
        /// </summary>
        public void SetMask(byte[] mask)
        {
            if (mask.Length != _mask.Length) throw new ArgumentException("Mask array length is invalid.");
            Buffer.BlockCopy(mask, 0, _mask, 0, mask.Length);
        }
        #endregion Methods

        #region Fields
        private Drawing.Size _resolution;
        private Frame _backgroundFrame;
        private Frame _referenceFrame;
        private Frame _frame;
        private byte[] _mask;
        private string _name;
        #endregion Fields
    }
}
