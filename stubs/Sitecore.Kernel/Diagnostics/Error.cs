// Stand-in for the CMS host's Sitecore.Diagnostics.Error: argument checks that throw.
using System;

namespace Sitecore.Diagnostics
{
  public static class Error
  {
    public static void AssertString(string value, string name, bool allowEmpty)
    {
      AssertObject(value, name);
      if (!allowEmpty && value.Length == 0)
      {
        throw new ArgumentException("Empty strings are not allowed.", name);
      }
    }

    public static void AssertObject(object value, string name)
    {
      if (value == null)
      {
        throw new ArgumentNullException(name);
      }
    }

    public static void Assert(bool condition, string message)
    {
      if (!condition)
      {
        throw new InvalidOperationException(message);
      }
    }
  }
}
