/*
 * Base for joins. It keeps the left table via SQLFromTable plus the ON conditions, and
 * GetSQLJoinString writes "left POSITION JOIN right ON c1 AND c2".
 */
using System;
using System.Text;

namespace DatabaseLib
{
  public abstract class SQLFromJoin : SQLFromTable
  {
    protected SQLFromJoin(string table, SQLONField[] conditions)
      : base(table)
    {
      m_conditions = conditions;
    }

    protected string GetSQLJoinString(String position, String table2)
    {
      StringBuilder sql = new StringBuilder(100);

      sql.Append(m_table);
      sql.Append(" ");
      sql.Append(position);
      sql.Append(" JOIN ");
      sql.Append(table2);
      sql.Append(" ON ");

      // Each condition but the last gets " AND ". With an empty array nothing follows " ON ".
      for (int i = 0; i < m_conditions.Length - 1; i++)
      {
        sql.Append(m_conditions[i].GetSQLString());
        sql.Append(" AND ");
      }

      if (m_conditions.Length > 0)
        sql.Append(m_conditions[m_conditions.Length - 1].GetSQLString());

      return sql.ToString();
    }

    protected SQLField[] m_conditions;
  }
}
