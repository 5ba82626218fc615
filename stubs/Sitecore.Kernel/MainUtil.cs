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

    // A path of the site as a path on disk (FileUtil.MapPath).
    public static string MapPath(string path)
    {
      return IO.FileUtil.MapPath(path);
    }

    public static bool IsType(Type type, Type baseType)
    {
      return baseType.IsAssignableFrom(type);
    }

    // Writes to the current response at once.
    public static void Out(string value)
    {
      Out(value, true);
    }

    public static void Out(string value, bool lineBreak)
    {
      System.Web.HttpResponse response = System.Web.HttpContext.Current.Response;
      response.Write(lineBreak ? value + "<br>" : value);
      response.Flush();
    }

    public static bool IsID(string value)
    {
      return Data.ID.IsID(value);
    }

    // The ID made of the MD5 hash of the text.
    public static Data.ID GetMD5Hash(string value)
    {
      using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
      {
        return new Data.ID(new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value))));
      }
    }
  }
}
