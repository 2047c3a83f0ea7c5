using System.Text.Json;

namespace Zensalor.Core.Hardware;

/// <summary>
/// Keeps the calibration of one camera as a JSON file, named after the camera, in a storage folder.
/// </summary>
public class CalibrationProvider
{
    private readonly ImageSource _source;
    private readonly string _storagePath;

    public CalibrationProvider(ImageSource source, string storagePath)
    {
        _source = source;
        _storagePath = storagePath;
    }

    private string FilePath => Path.Combine(_storagePath, $"{_source.Name}.calibration.json");

    public bool HasCalibration() => File.Exists(FilePath);

    public CalibrationInfo GetCalibration() =>
        HasCalibration() ? JsonSerializer.Deserialize<CalibrationInfo>(File.ReadAllText(FilePath)) : null;

    public void SaveCalibration(CalibrationInfo calibration)
    {
        Directory.CreateDirectory(_storagePath);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(calibration));
    }
}
