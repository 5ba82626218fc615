namespace Sitecore.DALSALIA.Processes
{
  /// <summary>
  /// Exiting codes for the shell
  /// </summary>
  public enum ExitCode
  {
    /// <summary>
    /// Code used when the process exited gracefully
    /// </summary>
    SUCCESSFUL = 0,

    /// <summary>
    /// Code used when the process exited with an error
    /// </summary>
    ERROR = 1
  }
}
