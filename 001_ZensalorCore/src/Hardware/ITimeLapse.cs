using System.ComponentModel;

namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Interface supporting collecting discrete imaging and other data sources with data recorded to discrete intervals.
    /// </summary>
    public interface ITimeLapse : IDataSource, INotifyPropertyChanged
    {
        /// <summary>
        /// Performs any neccessary initialization before time-lapse collection occurs. Also creates empty image streams to store sequences during collection.
        /// </summary>
        /// <param name="totalFrameCount">The total number of frames or intervals that will be collected.</param>
        /// <returns>Returns an array of <see cref="ImageSequence"/> that have been initialized but not filled with any frames.</returns>
        ImageSequence[] InitTimeLapse(int totalFrameCount);

        /// <summary>
        /// Acquires a series of frames and stores them in the provided frame set.
        /// </summary>
        void CaptureTimeLapseFrame(ImageSequence[] sequences, CancellationToken cancelToken = default);
    }
}
