/*
 * Constructors for LogErrorEvent with the Error type. Any part left out defaults to an empty
 * message, a null exception or DateTime.Now, and each constructor chains into the full one.
 */
using System;

namespace LoggingLib
{
    public class LogNormalErrorEvent : LogErrorEvent
    {
        public LogNormalErrorEvent(Exception exception) : this(exception, System.DateTime.Now) { }
        public LogNormalErrorEvent(Exception exception, DateTime timestamp) : this("", exception, timestamp) { }
        public LogNormalErrorEvent(string message) : this(message, System.DateTime.Now) { }
        public LogNormalErrorEvent(string message, DateTime timestamp) : this(message, null, timestamp) { }
        public LogNormalErrorEvent(string message, Exception exception) : this(message, exception, System.DateTime.Now) { }
        public LogNormalErrorEvent(string message, Exception exception, DateTime timestamp)
            : base(message, exception, timestamp, LogEventType.Error){}
    }
}
