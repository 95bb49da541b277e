/*
 * FROM sources: an abstract base, and a single table whose escaped name is the whole fragment.
 */
using System;

namespace DatabaseLib
{
  public abstract class SQLFrom : SQLString
  {
  };
  

  public class SQLFromTable : SQLFrom
  {
    public SQLFromTable(string tableName)
    {
      m_table = Utils.GetSQLCleanString(tableName);
    }

    public override String GetSQLString()
    {
      return m_table;
    }

    protected string m_table;
  }
}
