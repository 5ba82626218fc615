/*
 * Destination for progress messages: plain info text with an optional header level, line break or
 * bold, plus warnings and errors that may carry an exception.
 */
using System;

namespace Sitecore.V6DBConversion
{
  public interface IOutput
  {
    void Info(string message);

    void Info(string message, int headerLevel);

    void Info(string message, bool lineBreak);

    void Info(string message, bool lineBreak, bool bolded);

    void Warn(string message);

    void Error(string message);

    void Error(string message, Exception exception);
  }
}
