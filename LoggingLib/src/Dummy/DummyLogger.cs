/*
 * Logger that discards every event: LogEvents does nothing, Section reads as the empty string and
 * ignores assignments, and Dispose releases nothing. Query and clear calls throw
 * NotSupportedException, so it can replace a writing logger but not one whose logs are read back.
 */
using System;
using System.Collections.Generic;

namespace LoggingLib.Dummy
{
    public class DummyLogger : ILogger
    {

        #region ILogger Members

        public void LogEvents(params ILogEvent[] logEvent)
        {
            //Fa niente...
        }

        public List<EntityLog> GetLogs(LogEventType type)
        {
            throw new NotSupportedException("Operation not supported by DummyLogger");
        }

        public EntityLog GetLog(long id)
        {
            throw new NotSupportedException("Operation not supported by DummyLogger");
        }

        public bool ClearLogs()
        {
            throw new NotSupportedException("Operation not supported by DummyLogger");
        }

        public bool ClearLogs(long[] IDs)
        {
            throw new NotSupportedException("Operation not supported by DummyLogger");
        }

        public string Section
        {
            get
            {
                return "";
            }
            set
            {
                return;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            //niente...
        }

        #endregion
    }
}
