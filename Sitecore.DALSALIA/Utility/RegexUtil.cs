/*
 * Formats process output for display by starting each line with a tab-wrapped exec marker.
 */
using System;
using System.Text.RegularExpressions;

namespace Sitecore.DALSALIA.Utility
{
  public static class RegexUtil
  {
    public static readonly string BreakLineRegex = "\r\n";
    /// <summary>
    /// The longest alternative comes first, so a run of two or three CRLFs is replaced as one break
    /// instead of several.
    /// </summary>
    public static readonly string BreakLines = BreakLineRegex + BreakLineRegex + BreakLineRegex + "|" +
                                               BreakLineRegex + BreakLineRegex + "|" + BreakLineRegex;
    public static readonly Regex DoubleBreakLineRegex = new Regex(BreakLines, RegexOptions.Multiline | RegexOptions.IgnoreCase);
    public static readonly string ExecMarker = "\t[exec]\t";
    public static readonly string ExecBreakLine = BreakLineRegex + ExecMarker;

    public static string FormatExecOutput(this string message)
    {
      string result;
      if (message.StartsWith(BreakLineRegex))
      {
        // One leading CRLF is dropped, so the output does not open with an empty marked line.
        result = ExecMarker + DoubleBreakLineRegex.Replace(message.Remove(0,2), ExecBreakLine);
      }
      else
      {
        result = ExecMarker + DoubleBreakLineRegex.Replace(message, ExecBreakLine);
      }

      // A trailing break leaves a bare marker at the end, which is removed; for example,
      // a\r\n\r\nb\r\n becomes \t[exec]\ta\r\n\t[exec]\tb\r\n.
      if (result.EndsWith(ExecMarker))
      {
        return result.Remove(result.Length - ExecMarker.Length);
      }
      return result;
    }
  }
}
