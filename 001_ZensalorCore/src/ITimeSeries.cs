namespace Zensalor.Core
{
    /// <summary>
    /// Represents a set of samples in time with a start time and uniform separation between samples.
    /// </summary>
    public interface ITimeSeries
    {
        /// <summary>
        /// Gets the sampling rate of this sequence, defined to be seconds per sample.
        /// </summary>
        double SamplingTime { get; }

        /// <summary>
        /// Gets the time in seconds relative to stimulus onset at sample index 0.
        /// </summary>
        double StartTime { get; }
    }
}
