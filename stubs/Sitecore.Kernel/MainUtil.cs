// Stand-in for the CMS host's Sitecore.MainUtil.
using System;

namespace Sitecore
{
  public static class MainUtil
  {
    public static int GetInt(object value, int defaultValue)
    {
      int result;
      if (value is int)
      {
        return (int)value;
      }
      return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
    }

    public static object GetObject(object value, object defaultValue)
    {
      return value ?? defaultValue;
    }

    // Splits a path; empty parts (leading, trailing or doubled separators) are dropped.
    public static string[] Split(string value, char separator)
    {
      return value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static bool IsType(Type type, Type baseType)
    {
      return baseType.IsAssignableFrom(type);
    }
  }
}
