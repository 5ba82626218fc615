// Stand-in for the CMS host's Sitecore.DateUtil: ISO dates written as yyyyMMddTHHmmss.
using System;
using System.Globalization;

namespace Sitecore
{
  public static class DateUtil
  {
    public static string IsoNow
    {
      get { return ToIsoDate(DateTime.Now); }
    }

    public static string ToIsoDate(DateTime date)
    {
      return date.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
    }

    // Takes the date alone (yyyyMMdd) or with its time; anything else gives DateTime.MinValue.
    public static DateTime IsoDateToDateTime(string isoDate)
    {
      DateTime result;
      string[] formats = { "yyyyMMddTHHmmss", "yyyyMMdd" };
      return DateTime.TryParseExact(isoDate, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
    }
  }
}
