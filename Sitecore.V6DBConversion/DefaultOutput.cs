namespace Sitecore.V6DBConversion
{
  using System;

  /// <summary>
  /// The output of the pages: writes through Utils, so an attached report file gets the same lines.
  /// </summary>
  public class DefaultOutput : IOutput
  {
    public void Info(string message)
    {
      Utils.Out(message);
    }

    public void Info(string message, int headerLevel)
    {
      Utils.Out(string.Format("<h{0}>{1}</h{0}>", headerLevel, message), false);
    }

    public void Info(string message, bool lineBreak)
    {
      Utils.Out(message, lineBreak);
    }

    public void Info(string message, bool lineBreak, bool bolded)
    {
      Utils.Out(bolded ? "<b>" + message + "</b>" : message, lineBreak);
    }

    public void Warn(string message)
    {
      Utils.Warn(message);
    }

    public void Error(string message)
    {
      Utils.Error(message, null);
    }

    public void Error(string message, Exception exception)
    {
      Utils.Error(message, exception);
    }
  }
}
