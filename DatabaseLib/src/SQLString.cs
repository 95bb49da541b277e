/*
 * Common base of SQL fragments; each one renders its own text through GetSQLString.
 */
using System;

namespace DatabaseLib
{
  public abstract class SQLString
  {
    public abstract String GetSQLString();
  }
}
