/*
 * Inner join: the left table goes to the base, and the right one is escaped here, giving "a INNER
 * JOIN b ON a.id=b.id".
 */
namespace DatabaseLib
{
  public class SQLFromInnerJoin : SQLFromJoin
  {
    public SQLFromInnerJoin(string leftTable, string rightTable, params SQLONField[] conditions)
      : base(leftTable, conditions)
    {
      m_table2 = Utils.GetSQLCleanString(rightTable);
    }

    public override string GetSQLString()
    {
      return GetSQLJoinString("INNER", m_table2);
    }

    protected string m_table2;
  }
}
