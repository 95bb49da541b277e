/*
 * Stores log events as rows of the last_log table through DBBoundary and reads them back as
 * SqlEntityLog objects. LogEvents builds one delayed insert per event, with columns for time, type
 * and description, plus error bytes and section when present. Write failures are appended to a
 * local logger.log file rather than thrown. GetLogs and GetLog wrap DBException in LogException.
 * Close and Dispose disconnect only when this instance built the connection itself, and a
 * DBBoundary passed in is not disconnected.
 */
using System;
using System.Collections.Generic;
using DatabaseLib;
using LoggingLib.LogExceptions;
using DatabaseLib.DBExceptions;
using System.Diagnostics;
using System.IO;

namespace LoggingLib.Mysql
{
    public class MySqlLogger : ILogger
    {
        #region ILogger Memebers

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

        public bool LogDebugEvents
        {
            get
            {
                return m_logDebugEvents;
            }
            set
            {
                m_logDebugEvents = value;
            }
        }

        public MySqlLogger(string host, string database, string userName, string password): this (host, database, userName, password,"")
        {
        }

        /// <summary>
        /// If building or connecting fails, the exception is swallowed and isDBBoundaryCreated
        /// stays false. Later LogEvents calls then fail inside their own catch and are recorded in
        /// logger.log.
        /// </summary>
        public MySqlLogger(string host, string database, string userName, string password, string section)
        {
            m_logDebugEvents = true;
            m_section = section;

            try
            {
                m_DB = new DBBoundary(DBBoundary.GetStringConnection(host, database, userName, password));
                m_DB.Connect();
                isDBBoundaryCreated = true;
            }
            catch (Exception)
            {
                //non riesco a stabilire la connessione quindi non faccio niente!
            }
        }

        /// <summary>
        /// This constructor leaves m_logDebugEvents false, so Debug events are dropped until
        /// LogDebugEvents is set to true.
        /// </summary>
        public MySqlLogger(DBBoundary dbboundary)
        {
           m_DB = dbboundary;
           isDBBoundaryCreated = false;
        }

        public void Close()
        {
            try
            {
                if (isDBBoundaryCreated)
                {
                    m_DB.Disconnect();
                }
            }
            catch (Exception)
            {
            }
        }

        public void LogEvents(params ILogEvent[] logEvent)
        {
            try
            {
                for (int i = 0; i < logEvent.Length; i++)
                {
                    // Debug events are skipped when LogDebugEvents is false, and events of every
                    // other type pass.
                    if (m_logDebugEvents || logEvent[i].TypeOfEvent != LogEventType.Debug)
                    {
                        byte[] exception = logEvent[i].GetError();
                        List<SQLField> fields = new List<SQLField>(3);
                        fields.Add(new SQLField("Data", logEvent[i].TimeStamp));
                        fields.Add(new SQLField("TipoEvento", logEvent[i].TypeOfEvent));
                        fields.Add(new SQLField("Descrizione", logEvent[i].GetLogMessage()));

                        // The Errore and Sezione columns are added only for an event with error
                        // bytes or a non-empty section; otherwise the insert leaves them out.
                        if (exception != null)
                            fields.Add(new SQLField("Errore", exception));

                        if (m_section != "")
                            fields.Add(new SQLField("Sezione", m_section));


                        // Each event gets its own statement. A failure jumps out of the loop, so
                        // later events in the same call are not written.
                        m_DB.ExecuteSQL(SQLStringBuilder.GetSQLInsertDelayed(LOG_TABLE, fields.ToArray()));
                    }
                }
            }
            catch (Exception exception)
            {
                try
                {
                    // logger.log is opened for appending, relative to the process working
                    // directory. Any failure here is ignored, so LogEvents does not throw.
                    using (StreamWriter sw = new StreamWriter("logger.log", true))
                        sw.WriteLine(DateTime.Now.ToString() + " : " + exception.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        public List<EntityLog> GetLogs(LogEventType type)
        {
            try
            {
                string sql = SqlEntityLog.GetSQLSelectAll(type);

                SmartDataReader reader = m_DB.GetSmartReader(sql);

                List<EntityLog> logs = new List<EntityLog>();

                // A query with no rows returns an empty list rather than null. Entries are built
                // with includeException false, so each Exception is null.
                if (!reader.HasRows())
                    return logs;

                while (reader.Read())
                {
                    logs.Add(new SqlEntityLog(reader, false));
                }
                
                return logs;
            }
            catch (LogException ex)
            {
                throw ex;
            }
            catch(DBException exc)
            {
                throw new LogException("Errore nel database", exc);
            }
        }

        public EntityLog GetLog(long id)
        {
            try
            {
                string sql = SqlEntityLog.GetSQLSelect(id);

                SmartDataReader reader = m_DB.GetSmartReader(sql);

                // Returns null when no row has this ID. Otherwise it builds a single entry that
                // includes the deserialized exception.
                if (!reader.HasRows())
                    return null;

                return new SqlEntityLog(reader, true);
            }
            catch (LogException ex)
            {
                throw ex;
            }
            catch (DBException exc)
            {
                throw new LogException("Errore nel database", exc);
            }
        }

        public bool ClearLogs()
        {
            try
            {
                // Clearing runs the backup_log stored procedure and reports true when ExecuteSQL
                // returns a number above zero.
                return m_DB.ExecuteSQL("CALL backup_log();") > 0;
            }
            catch (DBException exc)
            {
                throw new LogException("Errore nel database", exc);
            }

        }

        public bool ClearLogs(long[] IDs)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }

        #endregion

        #region private members
        private const string LOG_TABLE = "last_log";

        private DBBoundary  m_DB;
        private bool isDBBoundaryCreated;
        private string m_section;
        private bool m_logDebugEvents;
        #endregion
    }

}
