/*
 * Spreads database calls over a pool of DBBoundary members, in turn. The constructor builds the
 * pool from one connection string. Connect opens each member and drops those that fail. Each
 * forwarding method then asks NextDbBoundary for the next member, through one enumerator shared
 * under lock(this). Connect must run first, and an empty pool makes NextDbBoundary throw
 * NotConnectedException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.Odbc;

using DatabaseLib.DBExceptions;

namespace DatabaseLib
{
  public class RoundRobinDBBoundary : IDBBoundary, IDisposable
  {
    /// <summary>
    /// Builds the ODBC string for the MySQL 3.51 driver by plain concatenation: host "h" and
    /// database "d" give "DRIVER={MySQL ODBC 3.51 Driver};SERVER=h;DATABASE=d;...".
    /// </summary>
    public static string GetStringConnection(string hostName, string dbName, string userName, string password)
    {
      return
        "DRIVER={MySQL ODBC 3.51 Driver};SERVER=" + hostName + ";DATABASE=" + dbName + ";USER=" + userName +
        ";PASSWORD=" + password +
        ";OPTION=3;";
    }

    /// <summary>
    /// Only creates connectionNumber unopened members. With zero, Connect finds an empty pool and
    /// throws NotConnectedException.
    /// </summary>
    public RoundRobinDBBoundary(string dbConnectionString, ushort connectionNumber)
    {
      m_connectionString = dbConnectionString;
      m_dbConnections = new List<DBBoundary>(connectionNumber);

      for (ushort i = 0; i < connectionNumber; i++)
        m_dbConnections.Add(new DBBoundary(dbConnectionString));

      m_dbConnectionsEnumerator = m_dbConnections.GetEnumerator();
    }

    public void Connect()
    {
      Exception excep = null;

      lock (this)
      {
        for (int i = 0; i < m_dbConnections.Count; i++)
        {
          DBBoundary current = null;

          try
          {
            current = m_dbConnections[i];
            current.Connect();
          }
          catch (IndexOutOfRangeException)
          { }
          catch (Exception e)
          {
            // Removing shifts the next member down to index i, so i is stepped back. With three
            // members and index 1 failing, i goes to 0, then to 1, which now holds the old third
            // member.
            if (m_dbConnections.Remove(current))
              i--;
            // Only the last failure is kept; it is rethrown if no member survives.
            excep = e;
          }
        }

        // With no connection at all there is no error to rethrow.
        if (m_dbConnections.Count == 0)
          throw excep ?? new NotConnectedException(this);

        // The list may have shrunk, and a List enumerator throws once its list changes, so a fresh
        // one is taken.
        m_dbConnectionsEnumerator = m_dbConnections.GetEnumerator(); 
      }
    }

    public OdbcConnection Connection
    {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    public string DbConnectionString
    {
      get
      {
        return m_connectionString;
      }
      set
      {
        m_connectionString = value;

        // Each existing member gets the new string, not just this object.
        lock (this)
        {
          foreach (DBBoundary db in m_dbConnections)
            db.DbConnectionString = m_connectionString;
        }
      }
    }

    public void Disconnect()
    {
      foreach (DBBoundary db in m_dbConnections)
        db.Disconnect();
    }

    public int ExecuteSQL(string sql)
    {
      return NextDbBoundary().ExecuteSQL(sql);
    }

    public long ExecuteSQLTransaction(List<string> SQLs)
    {
      return NextDbBoundary().ExecuteSQLTransaction(SQLs);
    }

    public long GetDBSize()
    {
      return NextDbBoundary().GetDBSize();
    }

    public string GetDBVersion()
    {
      return NextDbBoundary().GetDBVersion();
    }

    public OdbcDataReader GetReader(string SQL)
    {
      return NextDbBoundary().GetReader(SQL);
    }

    public object GetScalar(string sql)
    {
      return NextDbBoundary().GetScalar(sql);
    }

    public SmartDataReader GetSmartReader(string SQL)
    {
      return NextDbBoundary().GetSmartReader(SQL);
    }

    public long QueriesExecuted
    {
      get
      {
        long tot = 0;

        lock (this)
        {
          // The total is the sum of each member's own counter.
          foreach (DBBoundary db in m_dbConnections)
            tot += db.QueriesExecuted;
        }

        return tot;
      }
    }

    public int SecureExecuteSQL(string sql)
    {
      return NextDbBoundary().SecureExecuteSQL(sql);
    }

    public void SecureExecuteSQLTransaction(List<string> SQLs)
    {
      NextDbBoundary().SecureExecuteSQLTransaction(SQLs);
    }

    /// <summary>
    /// At the end of the list, Reset moves before the first member and the recursive call returns
    /// it. With two members, calls get 0, 1, 0, 1. The recursion re-enters a lock this thread
    /// already holds, which Monitor allows.
    /// </summary>
    private IDBBoundary NextDbBoundary()
    {
      // The enumerator is shared by every caller; with no connection left it would never move.
      lock (this)
      {
        if (m_dbConnections.Count == 0)
          throw new NotConnectedException(this);

        if (!m_dbConnectionsEnumerator.MoveNext())
        {
          m_dbConnectionsEnumerator.Reset();

          return NextDbBoundary();
        }
        else
          return m_dbConnectionsEnumerator.Current;
      }
    }

    public DataTable GetTable(string sql)
    {
      IDBBoundary dbBoundary = NextDbBoundary();

      // The chosen member's connection must be open before the query is delegated.
      if (dbBoundary.Connection.State != ConnectionState.Open)
        throw new NotConnectedException(this);

      return dbBoundary.GetTable(sql);
    }

    public void Dispose()
    {
      lock (this)
      {
        foreach (DBBoundary db in m_dbConnections)
          db.Dispose();
      }

      // After the members are disposed the list is dropped, so later calls on this object have no
      // pool.
      m_dbConnections = null;
    }

    private List<DBBoundary> m_dbConnections;
    private IEnumerator<DBBoundary> m_dbConnectionsEnumerator;
    private string m_connectionString;
  }
}
