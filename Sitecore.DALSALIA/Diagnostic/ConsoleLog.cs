/*
 * Writes log messages to the console with an Error, Warn or Info prefix. The static methods serve
 * direct calls, and the explicit ILog members forward to them, so both routes print the same
 * format.
 */
using System;

namespace Sitecore.DALSALIA.Diagnostic
{
  public class ConsoleLog : ILog
  {
    public static void Error(string message)
    {
      Console.WriteLine("Error : {0}", message);
    }

    public static void Warn(string message)
    {
      Console.WriteLine("Warn : {0}", message);
    }

    public static void Info(string message)
    {
      Console.WriteLine("Info : {0}", message);
    }

    void ILog.Warn(string message)
    {
      Warn(message);
    }

    void ILog.Info(string message)
    {
      Info(message);
    }

    void ILog.Error(string message)
    {
      Error(message);
    }
  }
}
