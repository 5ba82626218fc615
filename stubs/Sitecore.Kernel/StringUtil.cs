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

    // The rest of the text from start on; "" when start lies past its end.
    public static string Mid(string value, int start)
    {
      return start >= value.Length ? string.Empty : value.Substring(start);
    }
  }
}
