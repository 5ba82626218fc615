using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Items;

namespace Sitecore.UpgradeFramework.Diff.Installer.Utils
{
  public static class CommandUtils
  {
    private static readonly object initLock = new object();
    private static bool initialized;

    /// <summary>
    /// One-time setup before a package is read: the entries of added and changed items are sorted by database, path
    /// rank and path, so templates come before the items based on them and parents before their children.
    /// </summary>
    public static void Initialize()
    {
      lock (initLock)
      {
        if (initialized)
        {
          return;
        }

        ISortingKeyProvider provider = new AddChangeItemKeyProvider();
        EntrySorter.AddKeyProvider(new AddItemCommand().CommandPrefix, provider);
        EntrySorter.AddKeyProvider(new ChangeItemCommand().CommandPrefix, provider);
        initialized = true;
      }
    }
  }
}
