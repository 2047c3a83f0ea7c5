namespace Zensalor.Core
{
    /// <summary>
    /// Represents a raw signals at a discrete points of time.
    /// </summary>
    public interface IRawSignal : ISignal, ITimeSeries
    {
        /// <summary>
        /// Gets the encoding format of the analog data combined with with some metadata to reconstruct volts.
        /// </summary>
        SignalFormats Format { get; }
    }
}
