/*
 * Event for the Information, Warning and Debug types, holding a message and an optional exception.
 * The three-argument constructor rejects other types with LogException. The four-argument one
 * chains through it before storing the exception. GetError gives loggers the exception as
 * BinaryFormatter bytes, or null when there is none.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace LoggingLib
{
    public class LogNonErrorEvent : LogEvent
    {
         public LogNonErrorEvent(string message,
             DateTime timestamp, LogEventType eventType)
            : base(eventType, timestamp)
         {
             // The check runs after the base constructor has already stored the type; passing
             // LogEventType.Error, for example, throws here.
             if (eventType != LogEventType.Information &&
                 eventType != LogEventType.Warning &&
                 eventType != LogEventType.Debug)
                 throw new LogExceptions.LogException("Errore questo tipo di evento può contenere solo Information o Warning");

             m_message = message;
             m_exception = null;
         }

         public LogNonErrorEvent(string message, Exception exception,
             DateTime timestamp, LogEventType eventType)
             : this(message, timestamp, eventType)
         {
             m_exception = exception;
         }

         public override string GetLogMessage()
         {
             return m_message;
         }

         /// <summary>
         /// If serializing the exception throws, a SerializationException naming its type is
         /// serialized instead, so an exception that cannot be serialized still yields bytes.
         /// </summary>
         public override byte[] GetError()
         {
             MemoryStream ms = new MemoryStream();
             BinaryFormatter bf = new BinaryFormatter();

             if (m_exception != null)
             {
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

             return null;
         }
        
         public override string ToString()
         {
             return string.Format("{0} - {1}{2}",
                        base.ToString(),
                        m_message,
                        m_exception == null ? "": string.Format("  --> {0}::{1}", m_exception.ToString(), m_exception.Message));
         }

         private string m_message;
         private Exception m_exception;
    }
}
