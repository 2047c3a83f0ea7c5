/*
 * Read-only named signal of ushort samples, with its format, sampling time and start time.
 */
namespace Zensalor.Core
{
    public interface ISignal
    {
        string Name { get; }

        int Length { get; }

        ushort[] Points { get; }

        SignalFormats Format { get; }

        double SamplingTime { get; }

        double StartTime { get; }
    }
}
