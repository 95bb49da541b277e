/*
 * Wraps one ODBC connection and runs SQL over it as readers, tables, scalars, non-queries and
 * multi-statement transactions. Most operations go through CheckConnection first. It opens the
 * connection lazily through Connect and keeps any open failure in m_connectError, so the
 * DBConnectionException thrown next carries that cause. Driver errors pass through GetException,
 * which maps message text to foreign-key, duplicate-key or gone-away exceptions. On gone-away it
 * reconnects before returning, so GetReader, GetScalar and ExecuteSQL retry the statement once.
 * queriesExecuted is a running count shared by all operations. ExecuteSQL, GetScalar and
 * ExecuteSQLTransaction lock on the instance; the reader methods do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;
using DatabaseLib.DBExceptions;

namespace DatabaseLib
{
    public class DBBoundary : IDBBoundary
    {
        /// <summary>
        /// Null until the first Connect; each Connect that has to open assigns a new OdbcConnection
        /// here, replacing the previous object.
        /// </summary>
        OdbcConnection dbConnection;
        string connectionString;
        long queriesExecuted;
        string m_toString;
        /// <summary>
        /// Set by CheckConnection when Connect fails, and passed as the inner exception of the
        /// DBConnectionException its callers throw.
        /// </summary>
        Exception m_connectError;
        public long QueriesExecuted { get { return queriesExecuted; } }
        public OdbcConnection Connection
        {
            get { return dbConnection; }
        }
        public string DbConnectionString
        {
            get { return connectionString; }
            // Disconnect runs before the new string is stored, so any connection still open was
            // made with the old one; the next operation reopens with the new string through
            // CheckConnection.
            set
            {
                Disconnect();
                connectionString = value;
            }
        }
        public bool Connected
        {
            get
            {
                // Before the first Connect dbConnection is null; the resulting exception is caught
                // here and reported as not connected.
                try
                {
                    return dbConnection.State == ConnectionState.Open;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a MySQL ODBC driver connection string, with the four values inserted exactly as
        /// given; the result is meant for the constructor or DbConnectionString.
        /// </summary>
        public static string GetStringConnection(string hostName, string dbName, string userName, string password)
        {
            return "DRIVER={MySQL ODBC 5.1 Driver};SERVER=" + hostName + ";DATABASE=" + dbName + ";USER=" + userName + ";PASSWORD=" + password + ";OPTION=3;";
        }

        /// <summary>
        /// Only stores the string; nothing is opened until Connect or the first operation that
        /// calls CheckConnection.
        /// </summary>
        public DBBoundary(string dbConnectionString)
        {
            connectionString = dbConnectionString;
            dbConnection = null;
            queriesExecuted = 0;
        }

        /// <summary>
        /// Returns at once when already open; otherwise it creates a fresh OdbcConnection and opens
        /// it, wrapping any failure in DBConnectionException with the cause inside.
        /// </summary>
        public void Connect()
        {
            if (Connected) return;
            try
            {
                dbConnection = new OdbcConnection(connectionString);
                dbConnection.Open();
            }
            catch (Exception e)
            {
                throw new DBConnectionException(this, "Impossibile connettersi al DB", e);
            }
        }

        public string GetDBVersion()
        {
            if (!CheckConnection(dbConnection))
                throw new DBConnectionException(this, "Connessione al DB non effettuata. Impossibile eseguire l'operazione.", m_connectError);
            return dbConnection.ServerVersion;
        }

        /// <summary>
        /// Sums data_length and index_length over every row of the table status, giving the bytes
        /// used by table data plus indexes; NULL values are skipped. Rows (16384, 0) and (49152,
        /// 32768) give 98304.
        /// </summary>
        public long GetDBSize()
        {
            SmartDataReader sdr = GetSmartReader("show table status");
            long size = 0;
            try
            {
                while (sdr.Read())
                {
                    // The driver returns these BIGINT UNSIGNED columns as Decimal.
                    if (!sdr.IsDbNull("data_length")) size += (long)sdr.ReadULongFromDecimal("data_length");
                    if (!sdr.IsDbNull("index_length")) size += (long)sdr.ReadULongFromDecimal("index_length");
                }
            }
            finally
            {
                // The connection is free for the next command only once the reader is closed.
                sdr.Reader.Close();
            }
            return size;
        }

        /// <summary>
        /// The Table argument is never read; a new DataTable is filled and returned. Only
        /// OdbcException is wrapped in DBException; other failures pass through unchanged.
        /// </summary>
        [Obsolete("E' sempre meglio utilizzare il metodo GetReader()")]
        public DataTable GetDataTable(string SQL, DataTable Table)
        {
            if (!CheckConnection(dbConnection))
                throw new DBConnectionException(this, "Connessione al DB non effettuata. Impossibile eseguire l'operazione.", m_connectError);
            OdbcCommand cmd;
            OdbcDataAdapter adapter;
            try
            {
                cmd = new OdbcCommand(SQL, dbConnection);
                adapter = new OdbcDataAdapter(cmd);
                Table = new DataTable();
                adapter.Fill(Table);
            }
            catch (OdbcException e) { throw new DBException(this, e.Message, e); }
            cmd.Dispose();
            adapter.Dispose();
            queriesExecuted++;
            return Table;
        }

        /// <summary>
        /// On failure the error is translated by GetException. If it is gone-away, GetException has
        /// already reconnected, so the same SQL is run once more on the new connection. A second
        /// failure is translated again, keeping the first message. The caller owns the returned
        /// reader and closes it.
        /// </summary>
        public OdbcDataReader GetReader(string SQL)
        {
            if (!CheckConnection(dbConnection))
                throw new DBConnectionException(this, "Connessione al DB non effettuata. Impossibile eseguire l'operazione.", m_connectError);
            OdbcCommand cmd;
            OdbcDataReader reader;
            try
            {
                cmd = new OdbcCommand(SQL, dbConnection);
                reader = cmd.ExecuteReader();
            }
            catch (OdbcException e)
            {
                Exception e2 = GetException(e, "Errore nell'istruzione SQL: " + SQL);
                if (e2 is MySqlGoneAwayException)
                {
                    try
                    {
                        cmd = new OdbcCommand(SQL, dbConnection);
                        reader = cmd.ExecuteReader();
                        cmd.Dispose();
                        queriesExecuted++;
                        return reader;
                    }
                    catch (Exception e3)
                    {
                        e2 = GetException(e3, e2.Message);
                    }
                }
                throw e2;
            }
            cmd.Dispose();
            queriesExecuted++;
            return reader;
        }

        /// <summary>
        /// Wraps the reader from GetReader, so the same connection check, retry and counting apply.
        /// </summary>
        public SmartDataReader GetSmartReader(string SQL)
        {
            return new SmartDataReader(GetReader(SQL));
        }

        /// <summary>
        /// Shared by GetScalar and GetTable; it ensures the connection through CheckConnection
        /// before building the command.
        /// </summary>
        private OdbcCommand GetCommand(string SQL)
        {
            OdbcCommand cmd;
            if (!CheckConnection(dbConnection))
                throw new DBConnectionException(this, "Connessione al DB non effettuata. Impossibile eseguire l'operazione.", m_connectError);
            cmd = new OdbcCommand(SQL, dbConnection);
            if (cmd == null)
            {
                throw new DBException(this, "Impossibile eseguire lo script SQL");
            }
            // Counts the command when it is built, not when it runs.
            queriesExecuted++;
            return cmd;
        }

        /// <summary>
        /// Locked so concurrent callers do not interleave commands on the shared connection. A
        /// gone-away error gets one retry with a new command from GetCommand, which counts the
        /// query again. Any other error, or a failed retry, is thrown translated.
        /// </summary>
        public object GetScalar(string sql)
        {
            lock (this)
            {
                try
                {
                    return GetCommand(sql).ExecuteScalar();
                }
                catch (Exception e)
                {
                    e = GetException(e, "Errore durante l'esecuzione della query SQL:" + sql);
                    if (e is MySqlGoneAwayException)
                    {
                        try
                        {
                            return GetCommand(sql).ExecuteScalar();
                        }
                        catch (Exception e2)
                        {
                            e = GetException(e2, "Errore durante l'esecuzione della query SQL:" + sql);
                            throw e;
                        }
                    }
                    throw e;
                }
            }
        }

        /// <summary>
        /// Unlike the other operations it checks Connected instead of CheckConnection, so it throws
        /// NotConnectedException rather than opening the connection. Errors from Fill are not
        /// translated.
        /// </summary>
        public DataTable GetTable(string sql)
        {
            if (!Connected) throw new NotConnectedException(this);
            DataTable table = new DataTable();
            OdbcDataAdapter oda = new OdbcDataAdapter(GetCommand(sql));
            oda.Fill(table);
            return table;
        }

        /// <summary>
        /// Returns ExecuteNonQuery's affected-row count. The count of queries grows only when a run
        /// succeeds.
        /// </summary>
        public int ExecuteSQL(String sql)
        {
            OdbcCommand cmd;
            int result;
            if (!CheckConnection(dbConnection))
                throw new DBConnectionException(this, "Connessione al DB non effettuata. Impossibile eseguire l'operazione.", m_connectError);

            lock (this)
            {
                cmd = new OdbcCommand(sql, dbConnection);
                if (cmd == null)
                {
                    throw new DBException(this, "Impossibile inizializzare lo script SQL: " + sql);
                }
                try
                {
                    result = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    ex = GetException(ex, "Errore durante l'esecuzione dello script SQL: " + sql);
                    if (ex is MySqlGoneAwayException)
                    {
                        try
                        {
                            // The first command is disposed here because, after the reassignment,
                            // the finally block disposes only the retry command.
                            cmd.Dispose();
                            cmd = new OdbcCommand(sql, dbConnection);
                            result = cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex2)
                        {
                            throw GetException(ex2, "Errore durante l'esecuzione dello script SQL: " + sql);
                        }
                    }
                    else throw ex;
                }
                finally
                {
                    cmd.Dispose();
                }
                queriesExecuted++;
                return result;
            }
        }

        /// <summary>
        /// An UPDATE or DELETE whose WHERE matches no row makes ExecuteSQL return 0, and that
        /// becomes DBNoRowAffectedException.
        /// </summary>
        public int SecureExecuteSQL(string sql)
        {
            int count = ExecuteSQL(sql);
            if (count == 0) throw new DBNoRowAffectedException(this, "Nessuna modifica effettuata nel database. SQL: " + sql, null);
            return count;
        }

        /// <summary>
        /// Runs every statement on one command bound to a single transaction and sums the affected
        /// rows. Any failure, including a failed Commit, rolls the whole list back. There is no
        /// gone-away retry here, although GetException still reconnects.
        /// </summary>
        public long ExecuteSQLTransaction(List<string> SQLs)
        {
            if (!CheckConnection(dbConnection))
                throw new DBConnectionException(this, "Connessione al DB non effettuata. Impossibile eseguire l'operazione.", m_connectError);

            long rowsAffected = 0;
            lock (this)
            {
                OdbcTransaction trans = dbConnection.BeginTransaction();

                OdbcCommand cmd = dbConnection.CreateCommand();
                cmd.Transaction = trans;
                int i = 0;
                try
                {
                    for (i = 0; i < SQLs.Count; i++)
                    {
                        // Whitespace-only entries are skipped: for ["UPDATE …", "  ", "DELETE …"]
                        // only two statements run.
                        if (SQLs[i].Trim() != "")
                        {
                            cmd.CommandText = SQLs[i];
                            rowsAffected += cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
                catch (Exception e)
                {
                    try
                    {
                        trans.Rollback();
                        // i still indexes the failing statement, so the message names it. If
                        // Commit fails, i equals Count, and the message names the COMMIT.
                        Exception e2 = GetException(e, "Errore durante una transazione. Il database è stato ripristinato. SQL: " + (i < SQLs.Count ? SQLs[i] : "COMMIT"));
                        throw e2;
                    }
                    // Whatever the rollback throws; the translated error above is a DBException.
                    catch (Exception sqlE) when (!(sqlE is DBException))
                    {
                        throw new DBRollbackException(this,"Errore durante l'esecuzione della transazione. Impossibile ripristinare il punto d'inizio.", sqlE, e);
                    }
                    catch (Exception e2)
                    {
                        // Rethrows the translated error that the filter above lets through.
                        throw e2;
                    }
                }
                finally
                {
                    cmd.Dispose();
                    trans.Dispose();
                }
            }
            // Reached only after Commit. It adds the full list size, skipped blank entries
            // included.
            queriesExecuted += SQLs.Count;
            return rowsAffected;
        }

        /// <summary>
        /// The zero-row check runs after Commit, so the exception is thrown for a transaction that
        /// has already been committed. The message lists every statement, one per line.
        /// </summary>
        public void SecureExecuteSQLTransaction(List<string> SQLs)
        {
            if (ExecuteSQLTransaction(SQLs) == 0)
            {
                string str = "";
                string separator = "";
                for (int i = 0; i < SQLs.Count; i++)
                {
                    str += separator + SQLs[i];
                    separator = "\n";
                }
                throw new DBNoRowAffectedException(this, "La transazione non ha modificato nessuna riga. Sql:\n" + str, null);
            }
        }

        /// <summary>
        /// Classifies by message text in a fixed order: foreign key, then duplicate entry, then
        /// lost or gone-away connection (own or inner message), then an existing DBException
        /// unchanged, else a new DBException. For "… CONSTRAINT `fk_a` FOREIGN …", splitting on
        /// backquotes gives segments [" … CONSTRAINT ", "fk_a", " FOREIGN …"], so "fk_a" is passed
        /// as table.
        /// </summary>
        private Exception GetException(Exception e, String message)
        {
            if (e.Message.Contains("foreign key constraint fails"))
            {
                String table = "";
                String[] ss = e.Message.Split('`');
                for (int i = 0; i < ss.Length; i++)
                {
                    if (ss[i].Contains("CONSTRAINT") && i < ss.Length - 1) table = ss[i + 1];
                }
                return new DBForeignKeyException(this, message, table, e);
            }
            else if (e.Message.Contains("Duplicate entry"))
            {
                return new DBDuplicateKeyException(this, message, e);
            }
            else if (e.Message.Contains("Lost connection to MySQL server during query") || e.Message.Contains("MySQL server has gone away")
                    || (e.InnerException != null && (e.InnerException.Message.Contains("MySQL server has gone away") || e.InnerException.Message.Contains("Lost connection to MySQL server during query"))))
            {
                // Reconnecting here lets callers retry as soon as they see MySqlGoneAwayException.
                // If Connect throws, its DBConnectionException escapes instead.
                Disconnect();
                Connect();
                return new MySqlGoneAwayException(this, message);
            }
            else if (e is DBException)
            {
                return e;
            }
            else return new DBException(this, message, e);
        }

        /// <summary>
        /// The parameter is unused; the check always looks at the current dbConnection field. Any
        /// exception from Connect turns into false and is kept for the caller's exception.
        /// </summary>
        private bool CheckConnection(OdbcConnection Connection)
        {
            try
            {
                if (!Connected)
                {
                    Connect();
                    if (!Connected)
                        return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // Kept, so that the callers' exception carries the cause.
                m_connectError = e;
                return false;
            }
        }

        /// <summary>
        /// CheckConnection opens a closed connection, so calling this while closed opens and then
        /// closes it. When opening fails it returns silently.
        /// </summary>
        public void Disconnect()
        {
            if (!CheckConnection(dbConnection))
                return;

            try
            {
                dbConnection.Close();
            }
            catch (Exception e) { throw new DBConnectionException(this, "Errore durante la disconnessione del database", e); }
        }

        /// <summary>
        /// After this, Connected is false because the null reference is caught, and the next
        /// operation builds a new connection through Connect.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            this.dbConnection = null;
        }
    }
}
