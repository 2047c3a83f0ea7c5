/*
 * An analog trace with its timing and saturation range, plus the identity and history fields it
 * shares with other stored data. Only DateModified and DateSaved go through SetField; the other
 * setters assign without a change notification.
 */
using Zensalor.Core.Drawing;

namespace Zensalor.Core;

/// <summary>
/// An analog trace sampled at a fixed interval, kept in a <see cref="DataSet"/>.
/// </summary>
public class Waveform : ObservableObject, IMutableData
{
    private DateTime _dateModified;
    private DateTime _dateSaved;

    public Waveform(string name, double[] points, double startTime, double samplingTime, Range<double> saturationRange)
    {
        Name = name;
        // The array is kept as given, so later edits by the caller show in the waveform.
        Points = points;
        StartTime = startTime;
        SamplingTime = samplingTime;
        SaturationRange = saturationRange;
        Id = Guid.NewGuid();
        DateCreated = DateTime.Now;
        // Set on the field, so the constructor bypasses SetField; DateModified starts equal to
        // DateCreated.
        _dateModified = DateCreated;
        Tags = new HashSet<string>();
        // Tags and History start empty, not null; DateSaved keeps its default until set.
        History = Array.Empty<string>();
    }

    public double[] Points { get; }

    public double StartTime { get; }

    public double SamplingTime { get; }

    public Range<double> SaturationRange { get; }

    public Color Color { get; set; }

    public string Name { get; set; }

    public Guid Id { get; set; }

    public Guid ParentId { get; set; }

    public DateTime DateCreated { get; set; }

    public string Comment { get; set; }

    public IReadOnlySet<string> Tags { get; set; }

    public IReadOnlyList<string> History { get; set; }

    public string FilePath { get; set; }

    public DateTime DateModified
    {
        get => _dateModified;
        set => SetField(ref _dateModified, value);
    }

    public DateTime DateSaved
    {
        get => _dateSaved;
        set => SetField(ref _dateSaved, value);
    }
}
