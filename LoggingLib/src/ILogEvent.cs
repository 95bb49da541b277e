/*
 * What a logger reads from one event: time, type, message text and optional serialized error
 * bytes.
 */
using System;

namespace LoggingLib
{
    public interface ILogEvent
    {
        DateTime TimeStamp { get;}
        LogEventType TypeOfEvent{get;}
        string GetLogMessage();
        byte[] GetError();
    }
}
