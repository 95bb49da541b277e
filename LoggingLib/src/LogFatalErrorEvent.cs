/*
 * Convenience constructors for LogErrorEvent with the FatalError type. Any part not supplied
 * defaults to an empty message, a null exception or DateTime.Now. With an empty message,
 * GetLogMessage falls back to the exception's messages.
 */
using System;

namespace LoggingLib
{
    public class LogFatalErrorEvent : LogErrorEvent
    {
        public LogFatalErrorEvent(Exception exception) : this("", exception, System.DateTime.Now) { }
        public LogFatalErrorEvent(Exception exception, DateTime timestamp) : this("", exception, timestamp) { }
        public LogFatalErrorEvent(string message) : this(message, null, System.DateTime.Now) { }
        public LogFatalErrorEvent(string message, DateTime timestamp) : this(message, null, timestamp) { }
        public LogFatalErrorEvent(string message, Exception exception) : this(message, exception, System.DateTime.Now) { }
        public LogFatalErrorEvent(string message, Exception exception, DateTime timestamp)
            : base(message, exception, timestamp, LogEventType.FatalError){}
    }
}
