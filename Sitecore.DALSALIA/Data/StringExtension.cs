/*
 * Small string helpers for checking blanks, adding and removing double quotes, and formatting.
 */
using System;

namespace Sitecore.DALSALIA.Data
{
  public static class StringExtension
  {
    public static bool IsBlank(this string value)
    {
      return string.IsNullOrEmpty(value);
    }

    public static string AutoDoubleQuoteString(this string value)
    {
      // Quotes a value only when it is non-empty, contains a space and has no double quote; for
      // example, my db becomes "my db", and quoted values pass through unchanged.
      if (!IsBlank(value) && value.IndexOf(' ') > -1 && value.IndexOf("\"") == -1)
      {
        return String.Format("\"{0}\"", value);
      }

      return value;
    }

    public static string StripQuotes(this string value)
    {
      // Null becomes empty, and every leading and trailing double quote is removed.
      return (value ?? String.Empty).Trim('\"');
    }

    public static string FormatWith(this string value, params object[] args)
    {
      return string.Format(value, args);
    }
  }
}
