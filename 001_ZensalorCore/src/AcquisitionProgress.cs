/*
 * Tracks one device's read and write throughput and progress, raising change notifications through
 * the ObservableObject base. Read progress drives IsComplete, and Reset zeroes all four values
 * through their setters so listeners are notified.
 */
namespace Zensalor.Core;

public class AcquisitionProgress : ObservableObject
{
    private double _readMBps;
    private double _readProgress;
    private double _writeMBps;
    private double _writeProgress;

    public AcquisitionProgress(string deviceName)
    {
        DeviceName = deviceName;
    }

    public string DeviceName { get; set; }

    /// <summary>
    /// Megabytes read per second
    /// </summary>
    public double ReadMBps
    {
        get => _readMBps;
        set => SetField(ref _readMBps, value);
    }

    public double ReadProgress
    {
        get => _readProgress;
        set
        {
            SetField(ref _readProgress, value);
            // IsComplete is computed and has no setter, so this is how listeners learn it changed;
            // it is raised on every set of ReadProgress.
            OnPropertyChanged(nameof(IsComplete));
        }
    }

    /// <summary>
    /// Megabytes written per second
    /// </summary>
    public double WriteMBps
    {
        get => _writeMBps;
        set => SetField(ref _writeMBps, value);
    }

    public double WriteProgress
    {
        get => _writeProgress;
        set => SetField(ref _writeProgress, value);
    }

    /// <summary>
    /// Exact comparison, so 99.9 or 100.5 both report incomplete.
    /// </summary>
    public bool IsComplete => ReadProgress == 100;

    public void Reset()
    {
        ReadMBps = 0;
        ReadProgress = 0;
        WriteMBps = 0;
        WriteProgress = 0;
    }
}
