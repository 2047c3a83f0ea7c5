using Zensalor.Core.Drawing;

namespace Zensalor.Core;

/// <summary>
/// The camera settings an image sequence was acquired with.
/// </summary>
public record CameraInfo
{
    public int Width { get; set; }

    public int Height { get; set; }

    public int BitDepth { get; set; }

    public int Binning { get; set; }

    public double Gain { get; set; }

    public string CameraModel { get; set; }

    public string Mode { get; set; }

    public double ExposureTime { get; set; }

    public double SamplingTime { get; set; }

    public IReadOnlyList<Rectangle> Regions { get; set; } = Array.Empty<Rectangle>();

    /// <summary>
    /// Two bytes per pixel.
    /// </summary>
    public int GetFrameSize() => Width * Height * 2;
}
