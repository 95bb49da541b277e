/*
 * Read-only record of one stored log entry, holding a description, event type, exception,
 * timestamp and numeric id that are exposed through getters only. The fields are protected, so
 * subclasses such as SqlEntityLog can fill them from a data source by way of the protected
 * parameterless constructor.
 */
using System;

namespace LoggingLib
{
    [Serializable()]
    public class EntityLog
    {
        protected Exception m_exception;
        protected DateTime m_date;
        protected string m_descrizione;
        protected LogEventType m_logEventType;

        protected long m_id;

        public Exception Exception
        {
            get
            {
                return m_exception;
            }
        }

        public DateTime DateTime
        {
            get
            {
                return m_date;
            }
        }

        public LogEventType LogEventType
        {
            get
            {
                return m_logEventType;
            }
        }

        public string Descrizione
        {
            get
            {
                return m_descrizione;
            }
        }

        public long Id
        {
            get
            {
                return m_id;
            }
        }

        protected EntityLog()
        {
        }

        /// <summary>
        /// m_date is not set here, so DateTime stays at default(DateTime).
        /// </summary>
        public EntityLog(string descrizione, LogEventType tipoEvento, Exception errore, long id)
        {
            m_descrizione = descrizione;
            m_logEventType = tipoEvento;
            m_exception = errore;
            m_id = id;
        }
    }
}
