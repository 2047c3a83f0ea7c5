namespace Zensalor.Core.Hardware;

/// <summary>
/// The calibration of a camera: the physical size of its pixels.
/// </summary>
public class CalibrationInfo
{
    public ImageScale Scale { get; set; }
}
