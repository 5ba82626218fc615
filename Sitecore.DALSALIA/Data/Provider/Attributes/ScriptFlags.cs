namespace Sitecore.DALSALIA.Data.Provider.Attributes
{
  using System;

  /// <summary>
  /// Database script flag
  /// </summary>
  [Flags]
  public enum ScriptFlags
  {
    /// <summary>
    /// No Exception On Fail
    /// </summary>
    NoExceptionOnFail = 0x1,
  }
}
