/*
 * Builds a log entry from the current row of a SmartDataReader over last_log, and produces the SQL
 * text that selects rows by ID or by event type. MySqlLogger runs those queries and creates one
 * SqlEntityLog per row.
 */
using System;

using DatabaseLib;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace LoggingLib.Mysql
{
    public class SqlEntityLog : EntityLog
    {

        public SqlEntityLog(SmartDataReader reader, bool includeException)
        {
            m_descrizione = reader.ReadString("Descrizione");

            string eventType = reader.ReadString("TipoEvento");

            // The TipoEvento text is matched against enum names. Any other value, including
            // "Debug", becomes Information.
            if (eventType == LogEventType.FatalError.ToString())
                m_logEventType = LogEventType.FatalError;
            else if (eventType == LogEventType.Error.ToString())
                m_logEventType = LogEventType.Error;
            else if (eventType == LogEventType.Warning.ToString())
                m_logEventType = LogEventType.Warning;
            else
                m_logEventType = LogEventType.Information;

            if (includeException)
            {
                byte[] byteExc = reader.ReadBlob("Errore");

                // An empty blob means there is no exception. A SerializationException during
                // deserialization is wrapped in LogException. Other exceptions, including an
                // InvalidCastException when the stored object is not an Exception, propagate to
                // the caller.
                if (byteExc.Length <= 0)
                    m_exception = null;
                else
                {
                    MemoryStream excMemory = new MemoryStream(byteExc);
                    BinaryFormatter f = new BinaryFormatter();

                    try
                    {
                        m_exception = (Exception)f.Deserialize(excMemory);
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        m_exception = new LoggingLib.LogExceptions.LogException("Impossibile deserializzare l'eccezione!", ex);
                    }
                }
            }
            else
                m_exception = null;

            m_date = reader.ReadDateTime("Data");

            // The ID is read as a double and truncated toward zero by the cast to long.
            m_id = (long)reader.ReadDoubleFromDecimal("ID");
        }

        public static string GetSQLSelect(long ID)
        {
            return SQLStringBuilder.GetSQLSelect
                (
                    new SQLSelectFields(),
                    new SQLFromTable("last_log"),
                    new SQLConditionField("ID", ID)
                );
        }

        /// <summary>
        /// Compares TipoEvento with the type's name as text, for example "Warning".
        /// </summary>
        public static string GetSQLSelectAll(LogEventType type)
        {
            return SQLStringBuilder.GetSQLSelect
                (
                    new SQLSelectFields(),
                    new SQLFromTable("last_log"),
                    new SQLConditionField("TipoEvento", type.ToString())
                );
        }
    }
}
