namespace Zensalor.Core;

/// <summary>
/// The analog channels recorded beside an image sequence.
/// </summary>
public record SignalInfo
{
    public int BitDepth { get; set; }

    public int NumberOfChannels { get; set; }

    public int NumberOfSamples { get; set; }

    public double SamplingTime { get; set; }

    public double StartTime { get; set; }
}
