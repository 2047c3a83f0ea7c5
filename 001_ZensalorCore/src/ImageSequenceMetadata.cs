/*
 * Holds a sequence's identity, dates, comment, tags and history, with nested camera, acquisition,
 * calibration and signal info. DeepCopy duplicates it for independent editing, IsValid checks the
 * camera geometry, and ToString gives a readable summary.
 */
using System.Text;
using Zensalor.Core.Hardware;

namespace Zensalor.Core;

/// <summary>
/// Everything known about an image sequence besides its pixels; written beside image files as a
/// .json sidecar.
/// </summary>
public class ImageSequenceMetadata
{
    public string Name { get; set; } = string.Empty;

    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid ParentId { get; set; }

    public DateTime DateCreated { get; set; } = DateTime.Now;

    public DateTime DateModified { get; set; }

    public string Comment { get; set; } = string.Empty;

    public AcquisitionInfo Acquisition { get; set; } = new();

    public CameraInfo Image { get; set; } = new();

    public CalibrationInfo Calibration { get; set; } = new();

    public SignalInfo Signals { get; set; } = new();

    public List<string> History { get; set; } = new();

    public HashSet<string> Tags { get; set; } = new();

    /// <summary>
    /// Keeps the same Id, so the copy has the same identity. The records are copied member by
    /// member with `with`, and the regions get a new array so that lists are not shared.
    /// Calibration is a new object that holds the same Scale.
    /// </summary>
    public ImageSequenceMetadata DeepCopy() => new()
    {
        Name = Name,
        Id = Id,
        ParentId = ParentId,
        DateCreated = DateCreated,
        DateModified = DateModified,
        Comment = Comment,
        Acquisition = Acquisition with { },
        Image = Image with { Regions = Image.Regions.ToArray() },
        Calibration = new CalibrationInfo { Scale = Calibration.Scale },
        Signals = Signals with { },
        History = new List<string>(History),
        Tags = new HashSet<string>(Tags)
    };

    /// <summary>
    /// True when the image has a size, a bit depth of 1 to 16 and at least one region, every
    /// region inside the image.
    /// </summary>
    public bool IsValid()
    {
        var image = Image;
        // A null Image, a zero or negative size, or a bit depth outside 1 to 16 fails at once.
        if (image is null || image.Width <= 0 || image.Height <= 0 || image.BitDepth < 1 || image.BitDepth > 16)
            return false;
        // A null or empty region list is invalid. For a 16x8 image, (0,0,16,8) passes, but
        // (8,0,10,8) fails because 8 + 10 > 16.
        return image.Regions is { Count: > 0 } && image.Regions.All(r =>
            r.X >= 0 && r.Y >= 0 && r.Width > 0 && r.Height > 0 &&
            r.X + r.Width <= image.Width && r.Y + r.Height <= image.Height);
    }

    public override string ToString()
    {
        var text = new StringBuilder();
        text.AppendLine($"Name: {Name}");
        text.AppendLine($"Id: {Id}");
        // Local time, with slashes between date parts, to the second.
        text.AppendLine($"Date created: {DateCreated:yyyy/MM/dd HH:mm:ss}");
        text.AppendLine($"Comment: {Comment}");
        text.AppendLine($"Camera: {Image.CameraModel}");
        text.AppendLine($"Image size: {Image.Width}x{Image.Height}, {Image.BitDepth}-bit");
        text.AppendLine($"Regions: {string.Join(" ", Image.Regions.Select(r => $"({r.X},{r.Y},{r.Width},{r.Height})"))}");
        text.AppendLine($"Frames: {Acquisition.FrameCount}");
        text.AppendLine($"Sampling time: {Image.SamplingTime} s");
        text.AppendLine($"Start delay: {Acquisition.StartDelay}");
        text.AppendLine($"Analog channels: {Signals.NumberOfChannels}");
        text.AppendLine($"Tags: {string.Join(", ", Tags)}");
        return text.ToString();
    }
}
