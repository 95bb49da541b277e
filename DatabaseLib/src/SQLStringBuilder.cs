/*
 * Builds INSERT, REPLACE, UPDATE, SELECT and DELETE statements as text from table names, SQLField
 * objects and plain values. GetSQLObject turns each value into a literal. INSERT and REPLACE share
 * GetInsertStatement for their header. UPDATE and the on-duplicate insert use GetSQLFields to pick
 * fields by runtime type. Callers run the returned strings elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DatabaseLib
{

  public static class SQLStringBuilder
  {
    /// <summary>
    /// Any operator without a case falls back to "=".
    /// </summary>
    public static String GetSQLOperatorString(SQLOperator op)
    {
      switch (op)
      {
        case SQLOperator.EQUAL:
          return "=";
        case SQLOperator.LESS:
          return "<";
        case SQLOperator.LESS_EQUAL:
          return "<=";
        case SQLOperator.GREATER:
          return ">";
        case SQLOperator.GREATER_EQUAL:
          return ">=";
        case SQLOperator.UNEQUAL:
          return "<>";
      }

      return "=";
    }

    /// <summary>
    /// Type tests run in order. Strings and chars are escaped and quoted, and DateTime goes through
    /// GetSQLDate. A bool becomes 1 or 0, a byte array becomes a hex literal, and an enum is quoted
    /// by name. Null throws, which SQLField uses to write NULL. Anything else uses ToString with
    /// commas turned into dots, so a value printed as "3,5" becomes 3.5.
    /// </summary>
    public static String GetSQLObject(Object value)
    {
      if (value is string)
        return "'" + Utils.GetSQLCleanString((String)value) + "'";
      else if (value is char)
        return "'" + Utils.GetSQLCleanString(new String((Char)value, 1)) + "'";
      else if (value is DateTime)
        return "'" + Utils.GetSQLDate((DateTime)value) + "'";
      else if (value is bool)
        return ((bool)value ? "1" : "0");
      else if (value is byte[])
      {
        StringBuilder binarySequence = new StringBuilder(5000);
        binarySequence.Append("0x");

        // Each byte is written as two lowercase hex digits, so {0x0A, 0xFF} gives "0x0aff".
        for (int i = 0; i < ((byte[])value).Length; ++i)
          binarySequence.Append(String.Format("{0:x2}", ((byte[])value)[i]));
        
        return binarySequence.ToString();
      }
      else if (value is Enum)
        return "'" + value.ToString() + "'";
      else if (value == null)
        throw new ArgumentNullException("GetSQLObject() invocato con un valore null");
      else
        return value.ToString().Replace(',', '.');
    }

    /// <summary>
    /// Positional form with no column list, as in "INSERT INTO t VALUES(1,'a')".
    /// </summary>
    private static String GetSQLInsert(String tableName, bool replace, bool delayed, object[] values)
    {
      StringBuilder sql = GetInsertStatement(tableName, replace, delayed);

      sql.Append(" VALUES(");

      //Costruisco la parte dei contenuti
      for (int i = 0; i < values.Length - 1; i++)
      {
        sql.Append(SQLStringBuilder.GetSQLObject(values[i]));
        sql.Append(",");
      }

      // Needs at least one value; with none, the index is -1 and IndexOutOfRangeException is
      // thrown.
      sql.Append(SQLStringBuilder.GetSQLObject(values[values.Length - 1]));
      sql.Append(")");

      return sql.ToString();
    }

    /// <summary>
    /// Columns and values are written in the same order. Fields a=1 and b="x" give "INSERT INTO t
    /// (a,b) VALUES (1,'x')". A null value throws here through FieldValue.
    /// </summary>
    private static String GetSQLInsert(String tableName, bool replace, bool delayed, SQLField[] fields)
    {
      StringBuilder sql = GetInsertStatement(tableName, replace, delayed);

      sql.Append(" (");

      //Creo la lista delle colonne
      for (int i = 0; i < fields.Length - 1; i++)
      {
        sql.Append(fields[i].FieldName);
        sql.Append(",");
      }

      if (fields.Length > 0)
        sql.Append(fields[fields.Length - 1].FieldName);

      sql.Append(")");
      sql.Append(" VALUES (");

      //Creo la lista dei valori
      for (int i = 0; i < fields.Length - 1; i++)
      {
        sql.Append(fields[i].FieldValue);
        sql.Append(",");
      }

      if (fields.Length > 0)
        sql.Append(fields[fields.Length - 1].FieldValue);

      sql.Append(")");

      return sql.ToString();
    }

    /// <summary>
    /// The public entry points only choose the REPLACE and DELAYED flags for the two private
    /// builders.
    /// </summary>
    public static String GetSQLInsert(String tableName, params SQLField[] fields)
    {
      return GetSQLInsert(tableName, false, false, fields);
    }
    public static String GetSQLInsertDelayed(String tableName, params SQLField[] fields)
    {
      return GetSQLInsert(tableName, false, true, fields);
    }
    public static String GetSQLInsert(String tableName, params object[] values)
    {
      return GetSQLInsert(tableName, false, false, values);
    }
    public static String GetSQLReplace(String tableName, params SQLField[] fields)
    {
      return GetSQLInsert(tableName, true, false, fields);
    }
    public static String GetSQLReplace(String tableName, params object[] values)
    {
      return GetSQLInsert(tableName, true, false, values);
    }

    /// <summary>
    /// After the insert, every field that is not an SQLPrimaryKey becomes a comma-separated
    /// "name=value" pair in the UPDATE list.
    /// </summary>
    public static String GetSQLInsertAndUpdateOnDuplicate(String tableName, params SQLField[] fields)
    {
      StringBuilder sql = new StringBuilder(400);

      sql.Append(GetSQLInsert(tableName, false, false, fields));

      sql.Append("ON DUPLICATE KEY UPDATE");

      GetSQLFields(ref sql, typeof(SQLPrimaryKey), false, false, fields);

      return sql.ToString();
    }

    
    /// <summary>
    /// SET takes each field that is not an SQLConditionField, and WHERE takes the
    /// SQLConditionFields joined by AND. SQLField("name","x") plus SQLConditionField("id",5) gives
    /// "UPDATE t SET name='x' WHERE id = 5".
    /// </summary>
    public static String GetSQLUpdate(string tableName, params SQLField[] fields)
    {
      StringBuilder sql = new StringBuilder(200);

      sql.Append("UPDATE ");
      sql.Append(tableName);
      sql.Append(" SET");

      GetSQLFields(ref sql, typeof(SQLConditionField), false, false, fields);

      if (AtLeastOneCondition(fields))
      {
        sql.Append(" WHERE");

        GetSQLFields(ref sql, typeof(SQLConditionField), true, true, fields);
      }

      return sql.ToString();
    }

    private static bool AtLeastOneCondition(params SQLField[] fields)
    {
      foreach (SQLField field in fields)
        if (field is SQLConditionField)
          return true;

      return false;
    }

    /// <summary>
    /// isObjectClass picks the fields of objectClass (true) or the others (false). Each chosen
    /// field is written as " text" plus a separator. The last field is handled apart: if chosen it
    /// gets no separator, otherwise the separator already written is cut off.
    /// </summary>
    private static void GetSQLFields(ref StringBuilder sql, Type objectClass, bool isObjectClass, bool whereCondition,
                                      params SQLField[] fields)
    {
      bool check;

      String separator = whereCondition ? " AND" : ",";

      for (int i = 0; i < fields.Length - 1; i++)
      {
        check = objectClass.IsInstanceOfType(fields[i]);

        if (!isObjectClass)
          check = !check;

        if (check)
        {
          sql.Append(" ");
          sql.Append(fields[i].GetSQLString());
          sql.Append(separator);
        }
      }

      int lastIndex = fields.Length - 1;

      check = objectClass.IsInstanceOfType(fields[lastIndex]);

      if (!isObjectClass)
        check = !check;

      if (check)
      {
        sql.Append(" ");
        sql.Append(fields[lastIndex].GetSQLString());
      }
      else
        sql.Remove(sql.Length - separator.Length, separator.Length);
    }

    /// <summary>
    /// DELAYED applies only to INSERT and is ignored when replace is set.
    /// </summary>
    private static StringBuilder GetInsertStatement(String tableName, bool replace, bool delayed)
    {
      StringBuilder sql = new StringBuilder(200);
      String delayedStr;

      if (delayed)
        delayedStr = "DELAYED ";
      else
        delayedStr = "";

      if (replace)
        sql.Append("REPLACE INTO ");
      else
        sql.AppendFormat("INSERT {0}INTO ", delayedStr);

      sql.Append(Utils.GetSQLCleanString(tableName));

      return sql;
    }


    /// <summary>
    /// The fragments are inserted as rendered, as in "SELECT a, b FROM t".
    /// </summary>
    public static String GetSQLSelect(SQLSelectFields selectCondition, SQLFrom sqlFrom)
    {
      StringBuilder sql = new StringBuilder(200);

      sql.Append("SELECT ");
      sql.Append(selectCondition.GetSQLString());

      sql.Append(" FROM ");
      sql.Append(sqlFrom.GetSQLString());

      return sql.ToString();
    }

    /// <summary>
    /// WHERE is added only when conditions exist, and they are joined by AND.
    /// </summary>
    public static String GetSQLSelect(SQLSelectFields selectCondition, SQLFrom sqlFrom, params SQLConditionField[] fields)
    {
      StringBuilder sql = new StringBuilder(200);
      sql.Append(GetSQLSelect(selectCondition, sqlFrom));

      if (fields.Length > 0)
      {
        sql.Append(" WHERE ");

        for (int i = 0; i < fields.Length - 1; i++)
        {
          sql.Append(fields[i].GetSQLString());
          sql.Append(" AND ");
        }

        sql.Append(fields[fields.Length - 1].GetSQLString());
      }

      return sql.ToString();
    }

    /// <summary>
    /// Each join's text is appended right after the FROM fragment, with no separator added, and
    /// before WHERE.
    /// </summary>
    public static String GetSQLSelect(SQLSelectFields selectCondition, SQLFrom sqlFrom, SQLFromRecursiveJoin[] recursiveJoins, params SQLConditionField[] fields)
    {
      StringBuilder sql = new StringBuilder(200);
      sql.Append(GetSQLSelect(selectCondition, sqlFrom));

      for (int i = 0; i < recursiveJoins.Length; i++)
        sql.Append(recursiveJoins[i].GetSQLString());

      if (fields.Length > 0)
      {
        sql.Append(" WHERE ");

        for (int i = 0; i < fields.Length - 1; i++)
        {
          sql.Append(fields[i].GetSQLString());
          sql.Append(" AND ");
        }

        sql.Append(fields[fields.Length - 1].GetSQLString());
      }

      return sql.ToString();
    }

    /// <summary>
    /// An empty fields array gives "DELETE FROM t" with no WHERE, which removes every row.
    /// </summary>
    public static String GetSQLDelete(String tableName, params SQLConditionField[] fields)
    {
      StringBuilder sql = new StringBuilder(300);

      sql.Append("DELETE FROM ");
      sql.Append(Utils.GetSQLCleanString(tableName));

      if (fields.Length > 0)
      {
        sql.Append(" WHERE ");

        for (int i = 0; i < fields.Length - 1; i++)
        {
          sql.Append(fields[i].GetSQLString());
          sql.Append(" AND ");
        }

        sql.Append(fields[fields.Length - 1].GetSQLString());
      }

      return sql.ToString();
    }
  }
}
