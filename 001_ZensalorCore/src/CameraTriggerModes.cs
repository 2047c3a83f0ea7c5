/*
 * Ways an acquisition can be triggered: Software, External or ESTM.
 */
namespace Zensalor.Core
{
    public enum CameraTriggerModes
    {
        Software,
        External,
        ESTM
    }
}
