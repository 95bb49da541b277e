using System;

namespace DatabaseLib
{
    /// <summary>
    /// Not referenced by the code in this file.
    /// </summary>
    public enum SQLOperator { EQUAL, LESS, LESS_EQUAL, GREATER, GREATER_EQUAL, UNEQUAL }
}

namespace DatabaseLib.DBExceptions
{
    /// <summary>
    /// Eccezione di uso generico per gli accessi al database
    /// </summary>
    public class DBException : ApplicationException
    {
        /// <summary>
        /// The instance that raised the error, so handlers can inspect or reconnect it; may be null
        /// if the caller passes null.
        /// </summary>
        private IDBBoundary m_dbBoundary;
        public IDBBoundary DbBoundary { get { return m_dbBoundary; } }

        public DBException(IDBBoundary dbBoundary) : base() { this.m_dbBoundary = dbBoundary; }
        public DBException(IDBBoundary dbBoundary, string message) : base(message) { this.m_dbBoundary = dbBoundary; }
        public DBException(IDBBoundary dbBoundary, string message, Exception innerException) : base(message, innerException) { this.m_dbBoundary = dbBoundary; }
    }
}
