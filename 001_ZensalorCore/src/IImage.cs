namespace Zensalor.Core
{
    /// <summary>
    /// Represents an optical image.
    /// </summary>
    public interface IImage
    {
        /// <summary>
        /// Gets the number of bits per pixel.
        /// </summary>
        int BitDepth { get; }

        /// <summary>
        /// Gets the width of this frame.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of this frame.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Row-major pixel buffer of Width * Height values; histogram code indexes it as y * Width
        /// + x.
        /// </summary>
        ushort[] Pixels { get; }

        /// <summary>
        /// Gets the value at the specified coordinate.
        /// </summary>
        ushort GetPixel(int x, int y);

        /// <summary>
        /// Gets the average of the surrounding pixels at the specified coordinate.
        /// The distance is an inclusive "x" from the center: d=1 returns the average
        /// of a 3x3 window around the specified coordinate.
        /// </summary>
        double GetPixelAvg(int x, int y, int d);
    }
}
