/*
 * Column list prefixed with DISTINCT, such as "DISTINCT a, b". No columns gives "DISTINCT *".
 */
using System;

namespace DatabaseLib
{
  public class SQLSelectDistinctCondition : SQLSelectFields 
  {
    public SQLSelectDistinctCondition(params String[] selectCondition)
      : base(selectCondition)
    {}

    public override String GetSQLString()
    {
      return "DISTINCT " + base.GetSQLString();
    }
  }
}
