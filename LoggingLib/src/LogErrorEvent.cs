/*
 * Event for the Error and FatalError types, holding a message and an optional exception. The
 * constructor that takes only a timestamp and a type rejects other types with LogException, and
 * the richer constructors chain through it. When the message is null or empty, the chain of
 * exception messages stands in for it. GetError hands loggers the exception as BinaryFormatter
 * bytes.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace LoggingLib
{
    public class LogErrorEvent : LogEvent
    {
        public LogErrorEvent(DateTime timestamp, LogEventType errorType)
            :base(errorType, timestamp)
        {
            if(errorType != LogEventType.Error && errorType != LogEventType.FatalError)
                throw new LogExceptions.LogException("Errore questo tipo di evento può contenere solo errori");
        }

        public LogErrorEvent(string message, Exception exception,
            DateTime timestamp, LogEventType errorType) 
            : this (timestamp, errorType)
        {
            m_exception = exception;
            m_message = message;
        }

        public LogErrorEvent(string message, Exception exception)
            : this(message, exception, DateTime.Now, LogEventType.Error)
        {
        }

        /// <summary>
        /// This recurses to the innermost exception first, so messages read from innermost to
        /// outermost, joined by "\n". For example, an outer "A" wrapping an inner "B" gives "B\nA".
        /// </summary>
        private string GetErrorsMessages(Exception ex)
        {
            if(ex.InnerException != null)
                return GetErrorsMessages(ex.InnerException) + '\n' + ex.Message;

            return ex.Message;
        }

        public override string GetLogMessage()
        {
            if (string.IsNullOrEmpty(m_message) && m_exception != null)
                return GetErrorsMessages(m_exception);

            return m_message;
        }

        /// <summary>
        /// If the exception cannot be serialized, a SerializationException naming the original type
        /// is serialized in its place.
        /// </summary>
        public override byte[] GetError()
        {
            if (m_exception == null)
                return null;

            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                bf.Serialize(ms, m_exception);
            }
            catch (Exception)
            {
                bf.Serialize(ms, new SerializationException(
                    "Errore del logger. Impossibile serializzare l'eccezione del tipo " + m_exception.GetType().Name)
                    );
            }

            return ms.ToArray();
        }

        /// <summary>
        /// This uses m_message rather than GetLogMessage, so an event built with an empty message
        /// shows no text here.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}{2}", 
                   base.ToString(), 
                   m_message,
                   m_exception == null ? "" : string.Format("  --> {0}::{1}" , m_exception.ToString(), m_exception.Message));
        }

        private string m_message;
        private Exception m_exception;
    }
}
