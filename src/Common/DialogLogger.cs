/*
 * Adapts the IAceLogger interface onto a log4net ILog. Each level method forwards its composite
 * format string and arguments to the matching ...Format call. The parameterless constructor takes
 * a logger named after this class from LogManager. The other constructor accepts any ILog and
 * rejects null when the object is built, so no logging method has to check it again.
 */
using Ixdalin.Ace.Common;
using log4net;
using System;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    public class DialogLogger : IAceLogger
    {
        // https://logging.apache.org/log4net/release/manual/introduction.html

        private readonly ILog _log;

        public DialogLogger() : this(LogManager.GetLogger(typeof(DialogLogger)))
        {
        }

        public DialogLogger(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            _log = log;
        }

        public void LogCritical(string message, params object[] args)
        {
            // Critical messages are written at log4net's Fatal level.
            _log.FatalFormat(message, args);
        }

        public void LogDebug(string message, params object[] args)
        {
            _log.DebugFormat(message, args);
        }

        public void LogError(string message, params object[] args)
        {
            _log.ErrorFormat(message, args);
        }

        public void LogInformation(string message, params object[] args)
        {
            _log.InfoFormat(message, args);
        }

        public void LogTrace(string message, params object[] args)
        {
            // Trace messages go to the debug level, so the same Debug threshold decides whether
            // they are written.
            _log.DebugFormat(message, args);
        }

        public void LogWarning(string message, params object[] args)
        {
            _log.WarnFormat(message, args);
        }
    }
}
