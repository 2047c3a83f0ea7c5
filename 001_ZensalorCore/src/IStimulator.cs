/*
 * Selects a stimulation pattern by number and exposes a flag that disables stimulation.
 */
namespace Zensalor.Core
{
    public interface IStimulator
    {
        bool DisableStim { get; set; }

        void SetPattern(int number);
    }
}
