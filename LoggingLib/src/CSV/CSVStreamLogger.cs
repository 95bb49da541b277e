/*
 * Writes log events as semicolon-separated rows to a stream, either one passed in or one a
 * subclass sets through the protected m_streamLog field. LogEvents works under a lock on the
 * instance. It writes a header row the first time it sees a given stream object, then one row per
 * event: timestamp, event type, message and, when the event has error bytes, a Base64 column.
 * Escaping and separators come from CSVFormatter.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LoggingLib.CSV
{
    public class CSVStreamLogger : ILogger
    {
        private string m_section;

        protected CSVStreamLogger()
        {
        }

        public CSVStreamLogger(Stream streamLog)
        {
            m_streamLog = streamLog;
        }

        /// <summary>
        /// Each event yields a row of three or four fields. The error field is added only when
        /// GetError returns non-null, so rows without an error have one field fewer than the
        /// header. For example, an Information event gives "ts;Information;text" followed by
        /// "\r\n". A null element in logEvent throws NullReferenceException partway through the
        /// row.
        /// </summary>
        public void LogEvents(params ILogEvent[] logEvent)
        {
            lock (this)
            {
                CSVFormatter memStreamFormatter = new CSVFormatter();
                // L'intestazione si scrive una sola volta per stream
                if (m_streamWithHeader != m_streamLog)
                {
                    memStreamFormatter.InitializeStream(
                        m_streamLog,
                        "Timestamp",
                        "TipoEvento",
                        "Messaggio",
                        "Errore");
                    m_streamWithHeader = m_streamLog;
                }

                for (int i = 0; i < logEvent.Length; i++)
                {
                    memStreamFormatter.Serialize(m_streamLog,
                        logEvent[i].TimeStamp.ToString());
                    memStreamFormatter.Serialize(m_streamLog,
                        logEvent[i].TypeOfEvent.ToString());

                    if (logEvent[i].GetError() != null)
                    {
                        memStreamFormatter.Serialize(m_streamLog,
                            logEvent[i].GetLogMessage());
                        memStreamFormatter.Serialize(m_streamLog,
                            new CSVFormatter.BinaryObject(logEvent[i].GetError()),
                            true);
                    }
                    else
                    {
                        memStreamFormatter.Serialize(m_streamLog,
                            logEvent[i].GetLogMessage(),
                            true);
                    }
                }
            }
        }

        #region ILogger Members

        public System.Collections.Generic.List<EntityLog> GetLogs(LogEventType type)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public EntityLog GetLog(long id)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public bool ClearLogs()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public bool ClearLogs(long[] IDs)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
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
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        protected Stream m_streamLog;
        /// <summary>
        /// Last stream that received the header row; it is null until the first LogEvents call.
        /// </summary>
        private Stream m_streamWithHeader;
    }
}
