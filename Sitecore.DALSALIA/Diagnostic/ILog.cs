namespace Sitecore.DALSALIA.Diagnostic
{
  /// <summary>
  /// Log handling def
  /// </summary>
  public interface ILog
  {
    /// <summary>
    /// Logs an error message
    /// </summary>
    /// <param name="message">Error message</param>
    void Error(string message);

    /// <summary>
    /// Logs a warning message
    /// </summary>
    /// <param name="message">Warning message</param>
    void Warn(string message);

    /// <summary>
    /// Logs an informative message
    /// </summary>
    /// <param name="message">Informative message</param>
    void Info(string message);
  }
}
