/*
 * Log severity names with implicit values 0 (TRACE) through 5 (FATAL).
 */
namespace Zensalor.Core.Services
{
    public enum LogLevels
    {
        TRACE,
        DEBUG,
        INFO,
        WARNING,
        ERROR,
        FATAL
    }
}
