using System.ComponentModel;

namespace Zensalor.Core
{
    /// <summary>
    /// Represents a continuous acquisition of optical images with a single resolution.
    /// </summary>
    public interface IImageStream : INotifyPropertyChanged
    {
        /// <summary>
        /// Frames used as a background and a reference alongside the live one; ResetFrames clears
        /// them.
        /// </summary>
        Frame BackgroundFrame { get; }

        Frame CurrentFrame { get; }

        Frame ReferenceFrame { get; }

        int BitDepth { get; }

        int Height { get; }

        int Width { get; }

        string Name { get; set; }

        /// <summary>
        /// Per-pixel mask where 0 excludes a pixel, as Histogram.FromBinCount reads it.
        /// </summary>
        byte[] Mask { get; }

        Drawing.Size Resolution { get; set; }

        void ResetFrames();
    }
}
