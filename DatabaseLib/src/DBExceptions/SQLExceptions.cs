/*
 * Defines the exceptions thrown for database failures. All of them derive from DBException, which
 * keeps the IDBBoundary instance the error came from and exposes it through DB. Subclasses
 * separate connection, no-row, rollback, foreign-key, duplicate-key and MySQL gone-away errors.
 * DBRollbackException also carries a second exception, and DBForeignKeyException carries the key
 * name. Constructors hand the message, and where given the inner exception, straight to their
 * base.
 */
using System;
using System.Runtime.Serialization;

namespace DatabaseLib.DBExceptions
{
	[Serializable]
	public class DBException : Exception
	{
		/// <summary>
		/// Database instance the error came from; it is assigned in a public constructor and only
		/// read afterwards.
		/// </summary>
		private IDBBoundary m_db;
		
		public IDBBoundary DB
		{
			get
			{
				return m_db;
			}
		}

		/// <summary>
		/// Stores the boundary next to the message so a catch block can read it through DB without
		/// parsing text.
		/// </summary>
		public DBException(IDBBoundary dbIstance, string message) : base(message)
		{
			m_db = dbIstance;
		}

		public DBException(IDBBoundary dbIstance, string message, Exception innerException) : base(message, innerException)
		{
			m_db = dbIstance;
		}
		
		/// <summary>
		/// Called by the serialization infrastructure through Exception's (SerializationInfo,
		/// StreamingContext) constructor; it assigns no field of its own.
		/// </summary>
		protected DBException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class DBConnectionException : DBException
	{
		public DBConnectionException(IDBBoundary dbIstance, string message) : base(dbIstance, message)
		{
		}

		public DBConnectionException(IDBBoundary dbIstance, string message, Exception innerException) : base(dbIstance, message, innerException)
		{
		}

		protected DBConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class DBNoRowAffectedException : DBException
	{
		/// <summary>
		/// Only the form with an inner exception exists, so callers supply one, or null, when
		/// throwing.
		/// </summary>
		public DBNoRowAffectedException(IDBBoundary dbIstance, string message, Exception innerException) : base(dbIstance, message, innerException)
		{
		}
		
		protected DBNoRowAffectedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class DBRollbackException : DBException
	{
		/// <summary>
		/// Second exception kept beside InnerException; since the constructor takes both, one throw
		/// can carry two distinct causes.
		/// </summary>
		private Exception m_transactionOriginalException;

		public Exception TransactionOriginalException
		{
			get
			{
				return m_transactionOriginalException;
			}
		}

		public DBRollbackException(IDBBoundary dbIstance, string message, Exception innerException, Exception transactionOriginalException) : base(dbIstance, message, innerException)
		{
			m_transactionOriginalException = transactionOriginalException;
		}

		protected DBRollbackException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class DBForeignKeyException : DBException
	{
		private string m_foreignKeyName;

		public string ForeignKeyName
		{
			get {
				return m_foreignKeyName;
			}
		}

		/// <summary>
		/// foreignkeyName sits between message and innerException in the parameter list and is
		/// later read back through ForeignKeyName.
		/// </summary>
		public DBForeignKeyException(IDBBoundary dbIstance, string message, string foreignkeyName , Exception innerException) : base (dbIstance, message, innerException)
		{
			m_foreignKeyName = foreignkeyName;
		}

		protected DBForeignKeyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
	
	[Serializable]
	public class DBDuplicateKeyException : DBException
	{
		public DBDuplicateKeyException(IDBBoundary dbIstance, string message, Exception innerException) : base(dbIstance, message, innerException)
		{
		}
		protected DBDuplicateKeyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	#region MySQL Specific

	[Serializable]
	public class MySqlGoneAwayException : DBException
	{
		/// <summary>
		/// Only the message form exists, so InnerException is null on every instance built this
		/// way.
		/// </summary>
		public MySqlGoneAwayException(IDBBoundary db, string message) : base(db, message)
		{
		}
	}
	#endregion
}
