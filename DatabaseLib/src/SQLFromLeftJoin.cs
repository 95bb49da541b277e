/*
 * Left join: the left table goes to the base, and the right one is escaped here, giving "a LEFT
 * JOIN b ON a.id=b.id".
 */
namespace DatabaseLib
{
  public class SQLFromLeftJoin : SQLFromJoin
  {
    public SQLFromLeftJoin(string leftTable, string rightTable, params SQLONField[] conditions)
      : base(leftTable, conditions)
    {
      m_table2 = Utils.GetSQLCleanString(rightTable);
    }

    public override string GetSQLString()
    {
      return GetSQLJoinString("LEFT", m_table2);
    }

    protected string m_table2;
  }
}
