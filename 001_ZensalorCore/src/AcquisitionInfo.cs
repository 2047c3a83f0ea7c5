using System.Collections.Generic;

namespace Zensalor.Core;

public record AcquisitionInfo
{
    /// <inheritdoc />
    public AcquisitionInfo()
    {
        // By default a single iteration runs, and the trigger mode is empty rather than null.
        IterationCount = 1;
        TriggerMode = string.Empty;
    }

    /// <summary>
    /// Start delay (ms).
    /// </summary>
    public double StartDelay { get; set; }

    /// <summary>
    /// Frame count.
    /// </summary>
    public int FrameCount { get; set; }

    /// <summary>
    /// Iteration count.
    /// </summary>
    public int IterationCount { get; set; }

    /// <summary>
    /// Trigger mode.
    /// </summary>
    public string TriggerMode { get; init; }

    /// <summary>
    /// Sequencer mode.
    /// </summary>
    public int SequencerMode { get; init; }

    /// <summary>
    /// Sequencer duration (ms).
    /// </summary>
    public int SequencerDuration { get; init; }

    /// <summary>
    /// Sequencer delay (ms).
    /// </summary>
    public int SequencerDelay { get; init; }
}

public class AnalysisMetadata
{
    public AnalysisMetadata()
    {
        Name = string.Empty;
        // Each new instance gets a fresh id and the current local time, and empty collections
        // stand in for null.
        Id = Guid.NewGuid();
        DateCreated = DateTime.Now;
        History = Array.Empty<string>();
        Tags = new HashSet<string>();
        Comment = string.Empty;
    }

    /// <summary>
    /// Analysis name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// GUID.
    /// </summary>
    public Guid Id { get; init; }

    public DateTime DateCreated { get; init; }

    public IReadOnlyList<string> History { get; init; }

    public IReadOnlySet<string> Tags { get; init; }

    public string Comment { get; init; }

    public SourceImageInfo Source { get; init; }
}
