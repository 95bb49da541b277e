/*
 * Abstract base for events that stores the type and timestamp given at construction and leaves the
 * message and error bytes to subclasses. Its ToString gives the timestamp followed by the type
 * name in quotes, and the subclasses put their own text after it.
 */
using System;

namespace LoggingLib
{
    public abstract class LogEvent : ILogEvent
    {

        #region ILogEvent Members

        public abstract string GetLogMessage();
        public abstract byte[] GetError();

        public LogEvent(LogEventType eventType, DateTime timestamp)
        {
            m_eventType = eventType;
            m_timestamp = timestamp;
        }

        public DateTime TimeStamp
        {
            get
            {
                return m_timestamp;
            }
        }

        public LogEventType TypeOfEvent
        {
            get
            {
                return m_eventType;
            }
        }
        #endregion

        public override string ToString()
        {
            return string.Format("{0}: \"{1}\"", m_timestamp.ToString(), m_eventType.ToString());
        }

        protected DateTime m_timestamp;
        protected LogEventType m_eventType;
    }
}
