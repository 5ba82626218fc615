/*
 * One of three converters that Factory.GetSnapshotConverters creates and caches.
 */
namespace Sitecore.UpgradeFramework.Diff.Data.Items.SnapShot
{
  public class FileSystemDataItemConverter : ISnapShotConverter
  {
  }
}
