// Stand-in for the CMS host's Sitecore.StringExtensions.StringExtensions: string helpers as extension methods.
using System;

namespace Sitecore.StringExtensions
{
  public static class StringExtensions
  {
    public static string FormatWith(this string format, params object[] args)
    {
      return string.Format(format, args);
    }

    public static bool IsNullOrEmpty(this string value)
    {
      return string.IsNullOrEmpty(value);
    }

    public static bool StartsWith(this string value, string prefix, bool ignoreCase)
    {
      return value.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }
  }
}
