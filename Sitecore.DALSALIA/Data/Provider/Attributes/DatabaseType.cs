namespace Sitecore.DALSALIA.Data.Provider.Attributes
{
  using System;

  [Flags]
  public enum DatabaseType
  {
    Unknown = 0x0,
    /// <summary>
    /// Database is CMS type
    /// </summary>
    CMS = 0x1,
    /// <summary>
    /// Security
    /// </summary>
    Security = 0x2,
    /// <summary>
    /// OMS - Archive database
    /// </summary>
    OMS = 0x4,
    /// <summary>
    /// Every database type
    /// </summary>
    All = CMS | Security | OMS
  }
}
