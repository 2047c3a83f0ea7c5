using System.ComponentModel;

namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Represents a hardware device that acquires data.
    /// </summary>
    public interface IDataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the name of the aquisation source.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets the amount of time in seconds spent acquiring signals.
        /// </summary>
        double AcquisitionTime { get; set; }

        /// <summary>
        /// Gets or sets the period of time in milliseconds to wait before starting to record.
        /// </summary>
        int StartDelayMilliseconds { get; set; }

        /// <summary>
        /// Gets the number of bytes transferred per frame.
        /// </summary>
        int FrameSize { get; }

        /// <summary>
        /// Gets or sets the acquisition rate.
        /// </summary>
        double FrameRate { get; set; }

        /// <summary>
        /// Gets or sets the number of frames recorded during a single acquisition.
        /// </summary>
        int NumberOfFrames { get; set; }

        /// <summary>
        /// Initializes the acquisition and returns an empty data set based on the current configuration.
        /// </summary>
        IDataSet InitAcquisition();

        /// <summary>
        /// Records into the data set from InitAcquisition, which is expected to be called first;
        /// progress is reported and cancellation is checked through the given objects.
        /// </summary>
        void Record(AcquisitionProgress progress, CancellationToken cancelToken);

        /// <summary>
        /// Records and saves the data directly to disk to save RAM.
        /// </summary>
        /// <param name="outputDir">The ouput directory to store the recording after acquisition has finished.</param>
        IDataSet RecordToDisk(string outputDir, AcquisitionProgress progress, CancellationToken cancelToken);

        /// <summary>
        /// Returns a human-readable string representation of the current acquisition configuration.
        /// </summary>
        string GetCurrentConfigDescription();
    }
}
