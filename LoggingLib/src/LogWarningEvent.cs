/*
 * Warning-type LogNonErrorEvent. The constructors without a timestamp use DateTime.Now, and the
 * exception-only one uses an empty message.
 */
using System;

namespace LoggingLib
{
    public class LogWarningEvent : LogNonErrorEvent
    {
         public LogWarningEvent(string message, DateTime timestamp) : base(message, timestamp, LogEventType.Warning) {}
         public LogWarningEvent(string message) : this(message, DateTime.Now) { }
         public LogWarningEvent(string message, Exception exception) : base(message, exception, DateTime.Now, LogEventType.Warning) { }
         public LogWarningEvent(Exception exception) : base("", exception, DateTime.Now, LogEventType.Warning) { }
    }
}
