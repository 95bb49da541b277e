/*
 * Writes each event to the console as its ToString text followed by " << " and the section name,
 * and keeps no stored log. The query and clear members throw NotSupportedException, and Dispose
 * does nothing.
 */
using System;
using System.Collections.Generic;

namespace LoggingLib.Dummy
{
    public class DebugLogger : ILogger
    {
        public DebugLogger()
            : this("")
        {
        }

        public DebugLogger(string section)
        {
            m_section = section;
        }

        #region ILogger Members

        /// <summary>
        /// Events print in array order. With section "Db" each line ends in " &lt;&lt; Db"; with
        /// the parameterless constructor it ends in " &lt;&lt; ".
        /// </summary>
        public void LogEvents(params ILogEvent[] logEvent)
        {
            foreach (ILogEvent evt in logEvent)
                Console.WriteLine(evt.ToString() + " << " + m_section);
        }

        public System.Collections.Generic.List<EntityLog> GetLogs(LogEventType type)
        {
            throw new NotSupportedException("Operation not supported by DebugLogger");
        }

        public EntityLog GetLog(long id)
        {
            throw new NotSupportedException("Operation not supported by DebugLogger");
        }

        public bool ClearLogs()
        {
            throw new NotSupportedException("Operation not supported by DebugLogger");
        }

        public bool ClearLogs(long[] IDs)
        {
            throw new NotSupportedException("Operation not supported by DebugLogger");
        }

        public string Section
        {
            get
            {
                return m_section;
            }
            set
            {
                m_section = value;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        private string m_section;
    }
}
