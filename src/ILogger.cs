/*
 * A logging contract with format-string information and error messages, plus an error call that
 * carries an exception.
 */
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    public interface ILogger
    {
        void Information(string format, params object[] args);

        void Error(string format, params object[] args);

        void ErrorException(string message, Exception exception);
    }
}
