// Stand-in for the CMS host's Sitecore.Diagnostics.Log: the host's log; here the program's standard error.
using System;

namespace Sitecore.Diagnostics
{
  public static class Log
  {
    public static void Error(string message, Exception exception, Type owner)
    {
      Console.Error.WriteLine("ERROR " + owner.FullName + ": " + message + Environment.NewLine + exception);
    }

    public static bool Enabled
    {
      get { return true; }
    }

    public static void Error(string message, Exception exception, object owner)
    {
      Error(message, exception, owner.GetType());
    }

    public static void Error(string message, Type owner)
    {
      Console.Error.WriteLine("ERROR " + owner.FullName + ": " + message);
    }

    public static void Error(string message, object owner)
    {
      Error(message, owner.GetType());
    }

    public static void Info(string message, object owner)
    {
      Console.Error.WriteLine("INFO " + owner.GetType().FullName + ": " + message);
    }

    /// <summary>
    /// Writes every debug line; the host's log writes them only when its debug level is enabled.
    /// </summary>
    public static void Debug(string message)
    {
      Console.Error.WriteLine("DEBUG " + message);
    }

    public static void Debug(string message, object owner)
    {
      Console.Error.WriteLine("DEBUG " + owner.GetType().FullName + ": " + message);
    }
  }
}
