// Stand-in for the CMS host's Sitecore.StringUtil.
namespace Sitecore
{
  public static class StringUtil
  {
    public static string GetString(object value)
    {
      return GetString(value, string.Empty);
    }

    public static string GetString(object value, string defaultValue)
    {
      return value == null ? defaultValue : value.ToString();
    }

    // The text before the last separator; "" when it holds none.
    public static string GetLongestPrefix(string value, char separator)
    {
      int index = value.LastIndexOf(separator);
      return index < 0 ? string.Empty : value.Substring(0, index);
    }

    // The text split in two at the first (or last) separator; the whole text and "" where there is none.
    public static string[] Divide(string value, char separator, bool atLast)
    {
      int index = atLast ? value.LastIndexOf(separator) : value.IndexOf(separator);
      return index < 0 ? new[] { value, string.Empty } : new[] { value.Substring(0, index), value.Substring(index + 1) };
    }

    // The text from that position on, "" past its end.
    public static string Mid(string value, int start)
    {
      return start >= value.Length ? string.Empty : value.Substring(start);
    }

    // The two parts joined by the divider, or the one that is not empty.
    public static string Combine(object part1, object part2, string divider)
    {
      string first = GetString(part1), second = GetString(part2);
      return first.Length == 0 ? second : second.Length == 0 ? first : first + divider + second;
    }
  }
}
