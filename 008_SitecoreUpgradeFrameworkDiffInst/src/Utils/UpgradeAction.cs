namespace Sitecore.UpgradeFramework.Diff.Installer.Utils
{
  /// <summary>
  /// What an installer run does with a package: Preview reports and changes nothing, Upgrade applies it.
  /// </summary>
  public enum UpgradeAction
  {
    Preview,
    Upgrade
  }
}
