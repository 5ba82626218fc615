namespace Sitecore.UpgradeFramework.Diff.Installer
{
  /// <summary>
  /// How much a contingency entry matters; an entry already known from a preview drops one level.
  /// </summary>
  public enum ContingencyLevel
  {
    Info,
    Warning,
    Error,
    Collision
  }
}
