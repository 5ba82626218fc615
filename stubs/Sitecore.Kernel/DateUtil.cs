// Stand-in for the CMS host's Sitecore.DateUtil: dates written "yyyyMMddTHHmmss".
using System;

namespace Sitecore
{
  public static class DateUtil
  {
    public static string ToIsoDate(DateTime date)
    {
      return date.ToString("yyyyMMddTHHmmss");
    }
  }
}
