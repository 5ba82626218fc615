/*
 * Carries the outcome of a process run: the captured output and error text, the exit code and a
 * timeout flag, with Failed derived from the exit code.
 */
namespace Sitecore.DALSALIA.Processes
{
  public class ProcessResult
  {
    public ProcessResult(string standardOutput, string standardError, Processes.ExitCode errorCode, bool timedOut)
      : this(standardOutput, standardError, errorCode, timedOut, errorCode != ExitCode.SUCCESSFUL)
    {
    }

    private ProcessResult(string standardOutput, string standardError, Processes.ExitCode errorCode, bool timedOut, bool failed)
    {
      // Null streams become empty strings, so callers and HasErrorOutput can read them without
      // null checks.
      this.StandardOutput = standardOutput ?? string.Empty;
      this.StandardError = standardError ?? string.Empty;
      this.ExitCode = errorCode;
      this.TimedOut = timedOut;
      this.Failed = failed;
    }

    public Processes.ExitCode ExitCode { get; private set; }
    public bool Failed { get; private set; }
    public string StandardError { get; private set; }
    public string StandardOutput { get; private set; }
    public bool TimedOut { get; private set; }
    /// <summary>
    /// True only when the error text holds something other than whitespace.
    /// </summary>
    public bool HasErrorOutput { get { return StandardError.Trim() != string.Empty; } }
  }
}
