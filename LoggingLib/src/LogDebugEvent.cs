/*
 * Debug-type event carrying a message, the short name of a sending type and an optional exception.
 * The shorter constructors fill in defaults and chain down to the four-argument one, which uses
 * DateTime.Now when no timestamp is given. GetLogMessage prefixes the sender name to the message.
 * GetError turns the exception into BinaryFormatter bytes for loggers to store.
 */
using System;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;

namespace LoggingLib
{
    public class LogDebugEvent : LogEvent
    {
         public LogDebugEvent(string message): this(message, null) {}
         public LogDebugEvent(string message, Type sender): this(message, sender, null) {}
         public LogDebugEvent(string message, Type sender, Exception exception): this(message, sender, exception, DateTime.Now) {}
         public LogDebugEvent(string message, Type sender, Exception exception, DateTime timestamp)
             : base(LogEventType.Debug, timestamp)
         {
             // Only the text after the last dot is kept, so typeof(System.IO.Stream) gives
             // "Stream". A null sender yields "", and GetLogMessage then returns the bare message.
             string[] typeNameSplit = (sender != null) ? sender.ToString().Split('.') : new string[] {""};

             m_message = message;
             m_senderTypeName = typeNameSplit[typeNameSplit.Length - 1];
             m_exception = exception;
         }

         public override string GetLogMessage()
         {
             if (m_senderTypeName == "")
                 return m_message;

             return string.Format("{0}::{1}",m_senderTypeName, m_message);
         }

         /// <summary>
         /// If the exception cannot be serialized, a SerializationException naming its type is
         /// serialized instead, so the caller still gets bytes. The method returns null when there
         /// is no exception.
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
                        GetLogMessage(),
                        m_exception == null ? "": String.Format("  --> {0}::{1}", m_exception.ToString(), m_exception.Message));
         }

         private string m_message;
         private string m_senderTypeName;
         private Exception m_exception;
    }
}
