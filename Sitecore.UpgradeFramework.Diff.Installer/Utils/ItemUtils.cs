/*
 * Static helpers for Sitecore items. One deletes an item while ignoring failures, one finds a
 * specific language version of an item, and one creates the parent path for an item path.
 */
using System;
using Sitecore.Data.Items;
using Sitecore.Data;
using Sitecore;
using Sitecore.Globalization;

namespace Sitecore.UpgradeFramework.Diff.Installer.Utils
{
  public static class ItemUtils
  {
    /// <summary>
    /// Null is ignored. Any exception thrown by Delete is swallowed, so the caller continues
    /// whether or not the delete succeeded.
    /// </summary>
    public static void SilentDeleteItem(Item item)
    {
      if (item == null)
      {
        return;
      }
      try
      {
        item.Delete();
      }
      catch
      {
          // silently handle all exceptions
      }
    }

      /// <summary>
      /// Returns the version whose number equals version.Number in the given language. It returns
      /// null if the item cannot be loaded in that language or has no such version.
      /// </summary>
      public static Item GetItemVersion(this Item item, Language language, Sitecore.Data.Version version)
      {
          Item languageItem = item.Database.GetItem(item.ID, language);

          if (languageItem != null)
          {
              Item[] versions = languageItem.Versions.GetVersions();

              if (versions != null && versions.Length > 0)
              {
                  foreach (Item versionItem in versions)
                  {
                      if (versionItem.Version.Number == version.Number)
                      {
                          return versionItem;
                      }
                  }
              }
          }

          return null;
      }

      public static Item CreateParentFromPath(Database database, string itemPath)
      {
          if (database != null)
          {
              // The parent path comes from StringUtil.GetLongestPrefix, using the install key
              // separator. The result is null when the database is null or the prefix is empty.
              string commonPathPrefix = StringUtil.GetLongestPrefix(itemPath, Sitecore.Install.Constants.KeySeparator);
              if (commonPathPrefix.Length > 0)
              {
                  return database.CreateItemPath(commonPathPrefix);
              }
          }

          return null;
      }
  }
}
