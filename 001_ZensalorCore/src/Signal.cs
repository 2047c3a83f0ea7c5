namespace Zensalor.Core;

/// <summary>
/// Raw samples of one pixel or analog channel over time.
/// </summary>
public class Signal : IRawSignal
{
    public Signal(ushort[] points, double samplingTime, double startTime, SignalFormats format)
    {
        Points = points;
        SamplingTime = samplingTime;
        StartTime = startTime;
        Format = format;
    }

    public string Name { get; set; }

    /// <summary>
    /// The value the signal is measured against, such as the reference frame's pixel.
    /// </summary>
    public ushort Baseline { get; set; }

    public ushort[] Points { get; }

    public int Length => Points.Length;

    public SignalFormats Format { get; }

    public double SamplingTime { get; }

    public double StartTime { get; }
}
