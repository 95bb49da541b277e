using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data;

namespace DatabaseLib
{
    /// <summary>
    /// Implementations own a single connection; Dispose disconnects it.
    /// </summary>
    public interface IDBBoundary : IDisposable
    {
        void Connect();
        void Disconnect();
        /// <summary>
        /// Restituisce la quantità totale in byte dell'occupazione del database
        /// </summary>
        long GetDBSize();
        /// <summary>
        /// Restituisce la versione del database
        /// </summary>
        string GetDBVersion();
        /// <summary>
        /// Restituisce un DataReader sull'sql scelto
        /// </summary>
        OdbcDataReader GetReader(string SQL);
        /// <summary>
        /// Restituisce un DataTable con una select sulla stringa specificata
        /// </summary>
        DataTable GetTable(string sql);
        /// <summary>
        /// Restituisce il DataBase Count
        /// </summary>
        long QueriesExecuted { get; }
        /// <summary>
        /// Restituisce un oggetto fortemente tipizzato sulla SQL definita
        /// </summary>
        SmartDataReader GetSmartReader(string SQL);
        /// <summary>
        /// Restituisce il primo campo dell'sql eseguito
        /// </summary>
        object GetScalar(string sql);
        /// <summary>
        /// Esegue la query SQL(solitamente insert, update o delete) e restituisce il numero di righe modificate
        /// </summary>
        int ExecuteSQL(string sql);
        /// <summary>
        /// Esegue l'sql sicuramente se l'sql non ha modificato nessuna riga lancia una eccezione
        /// </summary>
        int SecureExecuteSQL(string sql);
        /// <summary>
        /// Esegue una transazione (inizio - eseguo l'sql - accetto o rigetto la modifica).
        /// Rigetta la modifica se c'è una errore sql.
        /// Restituisce quante righe sono state modificate
        /// </summary>
        long ExecuteSQLTransaction(List<string> SQLs);
        /// <summary>
        /// Come ExecuteSQLTransaction garantendo che viene modificata almeno una riga o si scatena una eccezione
        /// </summary>
        void SecureExecuteSQLTransaction(List<string> SQLs);

        /// <summary>
        /// Exposes the live connection; closing or replacing it from outside skips this instance's
        /// reconnect logic.
        /// </summary>
        OdbcConnection Connection { get; }

        /// <summary>
        /// Restituisce o setta la stringa di connessione che verrà utilizzata per la connessione al database
        /// </summary>
        string DbConnectionString { get; set; }
    }
}
