/*
 * Information-type LogNonErrorEvent with a message and a timestamp that defaults to DateTime.Now.
 */
using System;

namespace LoggingLib
{
    public class LogInformationEvent : LogNonErrorEvent
    {
         public LogInformationEvent(string message) : this(message, System.DateTime.Now) { }
         public LogInformationEvent(string message, DateTime timestamp) : base(message, timestamp, LogEventType.Information) { }
    }
}
