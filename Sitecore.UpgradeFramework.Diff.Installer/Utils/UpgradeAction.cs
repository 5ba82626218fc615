namespace Sitecore.UpgradeFramework.Diff.Installer.Utils
{
  /// <summary>
  /// What an installer run does with a package: Preview reports and changes nothing, Upgrade applies it.
  /// Install is the upgrade helper's name for Upgrade.
  /// </summary>
  public enum UpgradeAction
  {
    Preview,
    Upgrade,
    Install = Upgrade
  }
}
