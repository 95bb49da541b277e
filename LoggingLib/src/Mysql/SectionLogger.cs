/*
 * Wraps another ILogger so that writes go out under this wrapper's own section name while the
 * underlying logger is shared. Reads, clears and Dispose pass straight through, so disposing the
 * wrapper disposes the shared logger.
 */
using System;
using System.Collections.Generic;

namespace LoggingLib.Mysql
{
    public class SectionLogger : ILogger
    {
        public SectionLogger(ILogger baseLogger , string section)
        {
            m_logger = baseLogger;
            m_section = section;
        }

        #region ILogger Members


        /// <summary>
        /// Locks the wrapped logger, swaps in this section, writes, and then restores the previous
        /// section in finally, even if the write throws. The lock stops another SectionLogger on
        /// the same logger from changing the section mid-write, as long as every writer locks that
        /// same object.
        /// </summary>
        public void LogEvents(params ILogEvent[] logEvent)
        {
            lock (m_logger)
            {
                string sectionBackup = m_logger.Section;
                m_logger.Section = m_section;
                try
                {
                    m_logger.LogEvents(logEvent);
                }
                finally
                {
                    m_logger.Section = sectionBackup;
                }
            }
        }

        public System.Collections.Generic.List<EntityLog> GetLogs(LogEventType type)
        {
            return m_logger.GetLogs(type);
        }

        public EntityLog GetLog(long id)
        {
            return m_logger.GetLog(id);
        }

        public bool ClearLogs()
        {
            return m_logger.ClearLogs();
        }

        public bool ClearLogs(long[] IDs)
        {
            return m_logger.ClearLogs(IDs);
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
            m_logger.Dispose();
        }

        #endregion

        private ILogger m_logger;
        private string m_section;
    }
}
