namespace Zensalor.Core.Services
{
    /// <summary>
    /// Represents a general utility for logging messages.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Gets the last logged message.
        /// </summary>
        string LastMessage { get; }

        /// <summary>
        /// Logs a message to be used during development.
        /// </summary>
        /// <param name="message">The message to log.</param>
        void Trace(string message);

        /// <summary>
        /// Logs informational message at a debugging level.
        /// </summary>
        /// <param name="message">The message to log.</param>
        void Debug(string message);

        /// <summary>
        /// Logs a informational message during normal operation.
        /// </summary>
        /// <param name="message">The message to log.</param>
        void Info(string message);

        /// <summary>
        /// Logs a warning message for informational purposes regarding non-ideal conditions.
        /// </summary>
        /// <param name="message">The message to log.</param>
        void Warning(string message);

        /// <summary>
        /// Logs a recoverable <see cref="Exception"/> message.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="message">The message to log.</param>
        void Error(Exception ex, string message);

        /// <summary>
        /// Logs an unexpected, unrecoverable <see cref="Exception"/> that causes the software to terminate operation.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="message">The message to log.</param>
        void Fatal(Exception ex, string message);
    }
}
