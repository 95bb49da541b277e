/*
 * A column name with a value, rendered as "name=value". The name is escaped at construction, and
 * the value is formatted by SQLStringBuilder.GetSQLObject only when read.
 */
using System;
namespace DatabaseLib
{
  public class SQLField : SQLString
  {
    public string FieldName
    {
      get { return m_fieldName; }
    }

    public string FieldValue
    {
      get { return SQLStringBuilder.GetSQLObject(m_fieldValue); }
    }

    /// <summary>
    /// Leaves the value unset for subclasses that store their own.
    /// </summary>
    protected SQLField(string fieldName)
    {
      m_fieldName = Utils.GetSQLCleanString(fieldName);
    }

    public SQLField(string fieldName, object fieldValue)
    {
      m_fieldName = Utils.GetSQLCleanString(fieldName);
      m_fieldValue = fieldValue;
    }

    public override String GetSQLString()
    {
      try
      {
        return m_fieldName + "=" + SQLStringBuilder.GetSQLObject(m_fieldValue);
      }
      catch (ArgumentNullException)
      {
        // GetSQLObject throws ArgumentNullException for a null value, which becomes the literal
        // "name=NULL".
        return m_fieldName + "=NULL";
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    protected string m_fieldName;
    protected object m_fieldValue;
  }
}
