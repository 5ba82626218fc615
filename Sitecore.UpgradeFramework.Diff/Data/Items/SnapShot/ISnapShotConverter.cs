namespace Sitecore.UpgradeFramework.Diff.Data.Items.SnapShot
{
  /// <summary>
  /// Converts one kind of data item to and from a stored snapshot of a tree.
  /// </summary>
  public interface ISnapShotConverter
  {
  }
}
