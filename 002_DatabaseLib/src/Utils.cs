using System;

namespace DatabaseLib
{
  public class Utils
  {
    public static String GetSQLDate(DateTime date)
    {
      string results = date.Year + "-" + date.Month + "-" + date.Day + " " +
        date.Hour + ":" + date.Minute + ":" + date.Second;

      return results;
    }

    public static String GetSQLCleanString(String str)
    {
      str = str.Replace("\\", "\\\\");
      str = str.Replace("'", "\\'");

      return str;
    }
  }
}
