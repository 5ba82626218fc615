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
  }
}
