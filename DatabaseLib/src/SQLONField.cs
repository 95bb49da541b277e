/*
 * A join condition between two columns. The value is escaped but not quoted, as in "a.id=b.id".
 */
namespace DatabaseLib
{
  public class SQLONField : SQLField
  {
    public SQLONField(string fieldName, string fieldValue)
      : base(fieldName)
    {
      m_fieldValue = Utils.GetSQLCleanString(fieldValue);
    }

    public override System.String GetSQLString()
    {
      return m_fieldName + "=" + m_fieldValue;
    }
  }
}
