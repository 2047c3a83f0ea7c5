namespace Zensalor.Core.Hardware
{
    /// <summary>
    /// Represents a device or component that supports time-correlated data over time.
    /// </summary>
    public interface ITimeDependent
    {
        /// <summary>
        /// Gets the total number of frames in this sequence.
        /// </summary>
        int FrameCount { get; }

        /// <summary>
        /// Gets the current frame being rendered in this sequence, counting from zero.
        /// </summary>
        int CurrentFrame { get; set; }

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
