namespace Zensalor.Core
{
    /// <summary>
    /// Represents a list of optical images with each collected at discrete points of time to generated a continuous stream.
    /// </summary>
    public interface IImageSequence : IReadOnlyList<Frame>, ITimeSeries
    {
        /// <summary>
        /// Every frame in the sequence shares these dimensions and this bit depth.
        /// </summary>
        int Width { get; }

        int Height { get; }

        int BitDepth { get; }

        /// <summary>
        /// Physical scale of the pixels.
        /// </summary>
        ImageScale Scale { get; }

        /// <summary>
        /// Fills a buffer with the discrete time points at the specified x and y coordinate.
        /// </summary>
        /// <param name="x">The x coordinate to query.</param>
        /// <param name="y">The y coordinate to query.</param>
        /// <param name="buffer">The buffer to store signal values.</param>
        void GetSignal(int x, int y, Span<ushort> buffer);

        /// <summary>
        /// Fills a buffer with discrete time points between the specified starting and ending frames at the specified x and y coordinates.
        /// </summary>
        /// <param name="x">The x coordinate to query.</param>
        /// <param name="y">The y coordinate to query.</param>
        /// <param name="start">The starting frame index.</param>
        /// <param name="end">The ending frame index, exclusive.</param>
        /// <param name="buffer">The buffer to store signal values.</param>
        void GetSignal(int x, int y, int start, int end, Span<ushort> buffer);
    }
}
