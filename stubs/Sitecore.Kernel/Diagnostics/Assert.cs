// Stand-in for the CMS host's Sitecore.Diagnostics.Assert: checks that throw with the given message.
using System;

namespace Sitecore.Diagnostics
{
  public static class Assert
  {
    public static void IsNotNull(object value, string message)
    {
      if (value == null)
      {
        throw new InvalidOperationException(message);
      }
    }

    public static void IsNotNull(object value, string format, params object[] args)
    {
      if (value == null)
      {
        throw new InvalidOperationException(args.Length > 0 ? string.Format(format, args) : format);
      }
    }

    public static void IsTrue(bool condition, string message)
    {
      if (!condition)
      {
        throw new InvalidOperationException(message);
      }
    }

    public static void IsFalse(bool condition, string message)
    {
      IsTrue(!condition, message);
    }

    public static void ArgumentNotNull(object argument, string argumentName)
    {
      if (argument == null)
      {
        throw new ArgumentNullException(argumentName);
      }
    }

    public static void ArgumentNotNullOrEmpty(string argument, string argumentName)
    {
      if (string.IsNullOrEmpty(argument))
      {
        throw new ArgumentException("Null or empty argument", argumentName);
      }
    }

    public static void ArgumentCondition(bool condition, string argumentName, string message)
    {
      if (!condition)
      {
        throw new ArgumentException(message, argumentName);
      }
    }
  }
}
