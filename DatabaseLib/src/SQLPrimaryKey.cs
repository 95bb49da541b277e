/*
 * GetSQLInsertAndUpdateOnDuplicate leaves fields of this type out of its UPDATE list.
 */
namespace DatabaseLib
{
  public class SQLPrimaryKey : SQLField
  {
    public SQLPrimaryKey(string fieldName, object fieldValue)
      : base(fieldName, fieldValue)
    {
    }
  }
}
