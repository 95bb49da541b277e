/*
 * A WHERE-style comparison of name, operator and value, such as "age >= 18". The two-argument
 * constructor uses EQUAL.
 */
using System;

namespace DatabaseLib
{
  public class SQLConditionField : SQLField
  {
    public SQLConditionField(string fieldName, object fieldValue)
      : base(fieldName, fieldValue)
    {
      m_op = SQLOperator.EQUAL;
    }

    public SQLConditionField(string fieldName, object fieldValue, SQLOperator op)
      : base(fieldName, fieldValue)
    {
      m_op = op;
    }

    public override String GetSQLString()
    {
      // Spaces surround the operator, unlike SQLField's plain "name=value".
      return m_fieldName + " " + SQLStringBuilder.GetSQLOperatorString(m_op) + " " + SQLStringBuilder.GetSQLObject(m_fieldValue);
    }

    private SQLOperator m_op;
  }
}
