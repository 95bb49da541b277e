/*
 * Full logger contract: writing events, reading and clearing stored entries, a section name
 * applied to writes, and disposal.
 */
using System;
using System.Collections.Generic;

namespace LoggingLib
{
    public interface ILogger : IDisposable
    {
        void LogEvents(params ILogEvent[] logEvent);
        List<EntityLog> GetLogs(LogEventType type);
        EntityLog GetLog(long id);
        bool ClearLogs();
        bool ClearLogs(long[] IDs);
        string Section
        {
            get;
            set;
        }

    }
}
