/*
 * Writes one console line per call, prefixed with the level and the class name given at
 * construction; Information and Error fill their format with string.Format, while ErrorException
 * puts the exception's text on a new line after the message.
 */
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    /// <summary>
    /// Writes each message to the console with its level and the name of the logging class.
    /// </summary>
    internal class ConsoleLogger : ILogger
    {
        private readonly string _className;

        public ConsoleLogger(string className)
        {
            _className = className;
        }

        public void Information(string format, params object[] args)
        {
            Write("INFO", string.Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        public void ErrorException(string message, Exception exception)
        {
            // Concatenation calls the exception's ToString, so its type, message and stack trace
            // are all written.
            Write("ERROR", message + Environment.NewLine + exception);
        }

        private void Write(string level, string message)
        {
            Console.WriteLine("{0} {1}: {2}", level, _className, message);
        }
    }
}
