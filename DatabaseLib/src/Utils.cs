/*
 * GetSQLDate writes year-month-day hour:minute:second without zero padding, so month 3 is "3".
 * GetSQLCleanString escapes backslashes and single quotes.
 */
using System;

namespace DatabaseLib
{
  public class Utils
  {
    public static String GetSQLDate(DateTime date)
    {
      return date.Year + "-" + date.Month + "-" + date.Day + " " +
        date.Hour + ":" + date.Minute + ":" + date.Second;
    }

    public static String GetSQLCleanString(String str)
    {
      // Backslashes are doubled first, so the ones added before quotes are not doubled again.
      str = str.Replace("\\", "\\\\");
      str = str.Replace("'", "\\'");

      return str;
    }
  }
}
