using System;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Data.Serialization.ObjectModel;
using Sitecore.IO;

namespace Sitecore.UpgradeFramework.Diff.Installer.Utils
{
  public static class InstallerUtils
  {
    /// <summary>
    /// The database named in the contingency entries of files and folders.
    /// </summary>
    public static readonly string FileDatabaseName = "filesystem";

    /// <summary>
    /// Shown in messages instead of the value of a blob field.
    /// </summary>
    public static readonly string BlobIdentificator = "[blob value]";

    private static readonly string StandardValuesName = "__Standard Values";

    // Items under an earlier root are installed first: templates before the items based on them.
    private static readonly string[] PathRanks = { "/sitecore/templates", "/sitecore/system", "/sitecore/layout", "/sitecore/media library", "/sitecore/content" };

    private static readonly string[] DatabaseRanks = { "core", "master", "web" };

    /// <summary>
    /// A path of the site ("/bin/x.dll", "layouts/x.aspx"; "/" is the site's folder) as a path on disk.
    /// </summary>
    public static string MapRelatedPath(string path)
    {
      return FileUtil.MapPath(path);
    }

    public static int GetPathRank(string path)
    {
      for (int i = 0; i < PathRanks.Length; i++)
      {
        if (path.StartsWith(PathRanks[i], StringComparison.InvariantCultureIgnoreCase))
        {
          return (i + 1) * 10;
        }
      }

      return (PathRanks.Length + 1) * 10;
    }

    public static int GetDatabaseRank(string databaseName)
    {
      int rank = Array.FindIndex(DatabaseRanks, name => string.Compare(name, databaseName, true) == 0);
      return rank < 0 ? DatabaseRanks.Length : rank;
    }

    /// <summary>
    /// Whether the serialized item is the standard values item of a template in the database.
    /// </summary>
    public static bool IsStandardValueItem(SyncItem item, Database database)
    {
      if (string.Compare(item.Name, StandardValuesName, true) != 0 || !ID.IsID(item.ParentID))
      {
        return false;
      }

      Item parent = database.GetItem(ID.Parse(item.ParentID));
      return parent != null && TemplateManager.IsTemplate(parent);
    }

    /// <summary>
    /// The prefix of the package entry's install options for an item met under its own ID or under another one.
    /// </summary>
    public static string GetPrefix(string existingId, string syncId)
    {
      return string.Compare(existingId, syncId, true) == 0 ? "idcollision" : "pathcollision";
    }
  }
}
