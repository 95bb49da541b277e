/*
 * Holds escaped column names for a SELECT list and joins them with ", ". The constructors take
 * plain strings or the FieldName of SQLField objects, as a list or an array. Each name passes
 * through Utils.GetSQLCleanString.
 */
using System;
using System.Collections.Generic;

namespace DatabaseLib
{
  public class SQLSelectFields : SQLString
  {
    public override String GetSQLString()
    {
      // No columns, from the parameterless constructor or an empty array, selects every column
      // with "*".
      if (m_selectFields == null || m_selectFields.Length == 0)
        return "*";

      String result = "";

      // Every name but the last gets a ", " suffix, so ["a","b","c"] gives "a, b, c".
      for (int i = 0; i < m_selectFields.Length - 1; i++)
      {
        result += m_selectFields[i] + ", ";
      }

      if (m_selectFields.Length > 0)
        result += m_selectFields[m_selectFields.Length - 1];

      return result;
    }

    public SQLSelectFields()
    {
      m_selectFields = null;
    }

    public SQLSelectFields(List<String> selectFields)
    {
      m_selectFields = new string[selectFields.Count];

      for (int i = 0; i < selectFields.Count; i++)
        m_selectFields[i] = Utils.GetSQLCleanString(selectFields[i]);
    }

    public SQLSelectFields(params String[] selectFields)
    {
      m_selectFields = new string[selectFields.Length];

      for (int i = 0; i < selectFields.Length; i++)
        m_selectFields[i] = Utils.GetSQLCleanString(selectFields[i]);
    }

    /// <summary>
    /// Only the field names are used; the values are ignored.
    /// </summary>
    public SQLSelectFields(params SQLField[] selectFields)
    {
      m_selectFields = new string[selectFields.Length];

      for (int i = 0; i < selectFields.Length; i++)
        m_selectFields[i] = Utils.GetSQLCleanString(selectFields[i].FieldName );
    }

    public SQLSelectFields(List<SQLField> selectFields)
    {
      m_selectFields = new string[selectFields.Count ];

      for (int i = 0; i < selectFields.Count; i++)
        m_selectFields[i] = Utils.GetSQLCleanString(selectFields[i].FieldName);
    }

    private String[] m_selectFields;
  }
}
