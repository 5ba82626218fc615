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
  }
}
