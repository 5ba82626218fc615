/*
 * Keeps the state of one upgrade package install and stores it in the processing context's data
 * dictionary under one key, so every command installer in the run shares it. Installers record
 * files, folders and items as added or deleted. Later lookups check those records first, so
 * commands in the same run see each other's effects. The class also collects contingency entries
 * keyed by command key and decides collision behavior. It lays out a timestamped history folder
 * under the temp folder for backups and transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.UpgradeFramework.Diff.Installer
{
  using System.IO;
  using Sitecore.Configuration;
  using Sitecore.IO;
  using Sitecore.UpgradeFramework.Diff.Installer.Utils;
  using Sitecore;
  using Sitecore.UpgradeFramework.Diff.Interfaces;
  using Sitecore.Data;
  using Sitecore.Data.Items;
  using Sitecore.Collections;
  using Install.Framework;
  using Install.Utils;
  using Sitecore.Globalization;
  using Sitecore.UpgradeFramework.Diff.Utils;
  using InstallMode = Sitecore.UpgradeFramework.Diff.Utils.InstallMode;

  [Serializable]
  public class CommandInstallerContext
  {
    public static readonly string CommandInstallerContextKey = "CommandInstaller";

    /// <summary>
    /// Contingency entries keyed by their CommandKey. The key decides whether AddContingencyEntry
    /// replaces an entry, and it is what GetBehavior looks up.
    /// </summary>
    private readonly Dictionary<string, ContingencyEntry> entries;
    /// <summary>
    /// Item operations keyed by item ID and database name (see GetOperationKey). Once recorded
    /// through PerformCommandOperation, a key sits in at most one of the added and deleted maps.
    /// </summary>
    private readonly Dictionary<string, ItemDefinition> addedItems;
    private readonly Dictionary<string, ItemDefinition> deletedItems;
    /// <summary>
    /// Paths recorded by DeleteFile/AddFile and read by GetFilePath. These are separate from the
    /// post-action lists that the DeletedFiles and AddedFiles properties expose.
    /// </summary>
    private readonly List<string> deletedFiles;
    private readonly List<string> addedFiles;
    private readonly InstallMode mode;
    private readonly UpgradeAction action;
    private readonly string packageName;
    private readonly string upgradeHistoryRoot = String.Empty;
    private readonly string appPath = String.Empty;
    private readonly string deletedFilesFolder = "deleted";
    private readonly string modifiedFilesFolder = "modified";
    private readonly string transactionFolder = "transactions";
    private readonly List<string> deletedFolders = new List<string>();
    private readonly List<string> addedFolders = new List<string>();
    /// <summary>
    /// Post-action lists hold work deferred until after the install. They are exposed through the
    /// public AddedFolders, DeletedFolders, DeletedFiles, AddedFiles and ChangedFiles properties,
    /// and HasPostAction checks them.
    /// </summary>
    private readonly List<string> postDeleteFolders = new List<string>();
    private readonly List<string> postAddFolders = new List<string>();
    private readonly List<string> postDeleteFiles = new List<string>();
    private readonly List<FileCopyInfo> postAddFiles = new List<FileCopyInfo>();
    private readonly List<FileCopyInfo> postChangeFiles = new List<FileCopyInfo>();

    public string AppPath => this.appPath;

    public bool HasPostAction => this.postDeleteFiles.Count > 0 || this.postDeleteFolders.Count > 0 || this.postAddFiles.Count > 0 || this.postAddFolders.Count > 0 || this.postChangeFiles.Count > 0;

    public List<string> AddedFolders => this.postAddFolders;

    public List<string> DeletedFolders => this.postDeleteFolders;

    public List<string> DeletedFiles => this.postDeleteFiles;

    public List<FileCopyInfo> AddedFiles => this.postAddFiles;

    public List<FileCopyInfo> ChangedFiles => this.postChangeFiles;

    public string PackageName => this.packageName;

    /// <summary>
    /// Each of these three roots is a subfolder of the history root, mapped to a physical path.
    /// Unlike HistoryRoot, they do not create the folder.
    /// </summary>
    public string DeletedRoot => InstallerUtils.MapRelatedPath(FileUtil.MakePath(this.upgradeHistoryRoot, this.deletedFilesFolder));

    public string ModifiedRoot => InstallerUtils.MapRelatedPath(FileUtil.MakePath(this.upgradeHistoryRoot, this.modifiedFilesFolder));

    public string TransactionRoot => InstallerUtils.MapRelatedPath(FileUtil.MakePath(this.upgradeHistoryRoot, this.transactionFolder));

    /// <summary>
    /// Maps the history root to a physical path and creates the folder only when the action is an
    /// upgrade. For any other action a missing folder is returned as it is.
    /// </summary>
    public string HistoryRoot
    {
      get
      {
        string path = InstallerUtils.MapRelatedPath(this.upgradeHistoryRoot);
        if (!Directory.Exists(path) && this.action == UpgradeAction.Upgrade)
        {
          Directory.CreateDirectory(path);
        }

        return path;
      }
    }

    /// <summary>
    /// Resolves each recorded deletion to a live item: the database name is parsed back out of the
    /// key and the item is looked up by ID. Keys whose database can't be resolved, and items no
    /// longer present, are skipped, so the array can be shorter than the number of recorded
    /// deletions.
    /// </summary>
    public Item[] ItemsToBeDeleted
    {
      get
      {
        List<Item> items = new List<Item>();

        foreach (string key in this.deletedItems.Keys)
        {
          Database db = ExtractDatabase(key);

          if (db != null)
          {
            ItemDefinition definition = this.deletedItems[key];
            Item item = db.GetItem(definition.ID);

            if (item != null)
            {
              items.Add(item);
            }
          }
        }

        return items.ToArray();
      }
    }

    public CommandInstallerContext(string packageName, UpgradeAction action, InstallMode mode, IEnumerable<ContingencyEntry> entries)
    {
      this.packageName = packageName;
      this.mode = mode;
      this.action = action;

      this.entries = new Dictionary<string, ContingencyEntry>();
      this.addedItems = new Dictionary<string, ItemDefinition>();
      this.deletedItems = new Dictionary<string, ItemDefinition>();
      this.addedFiles = new List<string>();
      this.deletedFiles = new List<string>();

      // Dictionary.Add throws if two supplied entries share a CommandKey. A null sequence leaves
      // the map empty.
      if (entries != null)
      {
        foreach (var entry in entries)
        {
          this.entries.Add(entry.CommandKey, entry);
        }
      }

      // The history folder name ends with the package name, the timestamp in yyyyMMddTHHmmss form
      // and then the unpadded millisecond count.
      DateTime now = DateTime.Now;

      string historyFolder = FileUtil.MakePath(Settings.TempFolderPath, "__UpgradeHistory");
      this.upgradeHistoryRoot = FileUtil.MakePath(historyFolder, "Upgrade_" + packageName + "_" + now.ToString("yyyyMMddTHHmmss") + now.Millisecond);
      // Physical path of the application root, passed to the file backups together with the
      // history roots.
      this.appPath = InstallerUtils.MapRelatedPath("/");
    }

    /// <summary>
    /// Returns null when nothing is stored under CommandInstallerContextKey or when the stored
    /// value is of another type.
    /// </summary>
    public static CommandInstallerContext GetContext(IProcessingContext context)
    {
      CommandInstallerContext result = null;
      object value;
      if (context.Data.TryGetValue(CommandInstallerContextKey, out value))
      {
        result = value as CommandInstallerContext;
      }

      return result;
    }

    public static void SetContext(IProcessingContext context, CommandInstallerContext installerContext)
    {
      context.Data[CommandInstallerContextKey] = installerContext;
    }

    /// <summary>
    /// Replaces any context already stored, so a second call starts with empty records and a new
    /// history folder name.
    /// </summary>
    public static void Setup(IProcessingContext context, string packageName, UpgradeAction action, InstallMode mode,
      IList<ContingencyEntry> entries)
    {
      SetContext(context, new CommandInstallerContext(packageName, action, mode, entries));
    }

    public virtual bool GetFolderPath(string path, out string result)
    {
      return this.GetEntityPath(this.addedFolders, this.deletedFolders, path, out result);
    }

    public virtual bool GetFilePath(string path, out string result)
    {
      return this.GetEntityPath(this.addedFiles, this.deletedFiles, path, out result);
    }

    public void DeleteFolder(string path)
    {
      this.PerformFileCommandOperation(this.deletedFolders, this.addedFolders, path);
    }

    public void AddFolder(string path)
    {
      this.PerformFileCommandOperation(this.addedFolders, this.deletedFolders, path);
    }

    public void DeleteFile(string path)
    {
      this.PerformFileCommandOperation(this.deletedFiles, this.addedFiles, path);
    }

    public void AddFile(string path)
    {
      this.PerformFileCommandOperation(this.addedFiles, this.deletedFiles, path);
    }

    /// <summary>
    /// Returns true with the path when it is recorded as added, and true with a null result when it
    /// is recorded as deleted. Returns false when this run has no record of it.
    /// </summary>
    protected virtual bool GetEntityPath(List<string> added, List<string> deleted, string path, out string result)
    {
      result = null;
      if (added.Contains(path))
      {
        result = path;
        return true;
      }

      return deleted.Contains(path);
    }

    /// <summary>
    /// Moves a path into the first list: any record in the opposite list is removed, then the path
    /// is overwritten in place if present or appended if not, so repeated calls don't duplicate it.
    /// Matching is exact and case-sensitive. For example, AddFile then DeleteFile on the same path
    /// leaves it only in the deleted list.
    /// </summary>
    protected virtual void PerformFileCommandOperation(List<string> first, List<string> second, string path)
    {
      if (CommandInstallerContext.GetIndex(path, second) > -1)
      {
        second.Remove(path);
      }

      if (CommandInstallerContext.GetIndex(path, first) > -1)
      {
        first[CommandInstallerContext.GetIndex(path, first)] = path;
      }
      else
      {
        first.Add(path);
      }
    }

    private static int GetIndex(string key, List<string> list)
    {
      return list.IndexOf(key);
    }

    /// <summary>
    /// For an item recorded as added, builds an in-memory Item from its stored definition (current
    /// language, first version, empty field list) and returns true. For a recorded deletion it
    /// returns true with a null result. Otherwise it returns false.
    /// </summary>
    public virtual bool GetItem(ID id, Database database, out Item result)
    {
      result = null;
      string operationKey = GetOperationKey(id, database);

      if (this.addedItems.ContainsKey(operationKey))
      {
        ItemDefinition definition = this.addedItems[operationKey];
        result = new Item(definition.ID, new ItemData(definition, Language.Current, Sitecore.Data.Version.First, new FieldList()), database);
        return true;
      }

      return this.deletedItems.ContainsKey(operationKey);
    }

    /// <summary>
    /// Clears only the deleted-items record; an added-item record for the same key stays.
    /// </summary>
    public void ClearItemOperation(ItemDefinition item, Database database)
    {
      ClearItemOperation(this.deletedItems, item, database);
    }

    public void DeleteItem(ItemDefinition item, Database database)
    {
      PerformCommandOperation(this.deletedItems, this.addedItems, item, database);
    }

    public void AddItem(ItemDefinition item, Database database)
    {
      PerformCommandOperation(this.addedItems, this.deletedItems, item, database);
    }

    protected virtual void ClearItemOperation(Dictionary<string, ItemDefinition> operations, ItemDefinition item,
      Database database)
    {
      string key = GetOperationKey(item.ID, database);

      if (operations.ContainsKey(key))
      {
        operations.Remove(key);
      }
    }

    /// <summary>
    /// Same move-between-records rule as the file lists: the key is dropped from the opposite map,
    /// and the latest definition wins in the target map.
    /// </summary>
    protected virtual void PerformCommandOperation(Dictionary<string, ItemDefinition> first, Dictionary<string, ItemDefinition> second,
      ItemDefinition item, Database database)
    {
      string key = GetOperationKey(item.ID, database);
      if (second.ContainsKey(key))
      {
        second.Remove(key);
      }

      if (first.ContainsKey(key))
      {
        first[key] = item;
      }
      else
      {
        first.Add(key, item);
      }
    }

    /// <summary>
    /// The key is the ID text, an underscore and the database name. ExtractDatabase reads the name
    /// back from after the last underscore.
    /// </summary>
    private string GetOperationKey(ID id, Database database)
    {
      return id + "_" + database.Name;
    }

    /// <summary>
    /// Returns null for a key with no underscore, or when Factory.GetDatabase throws for the parsed
    /// name.
    /// </summary>
    private Database ExtractDatabase(string key)
    {
      string name = string.Empty;

      if (!key.Contains("_"))
      {
        return null;
      }

      name = key.Substring(key.LastIndexOf("_") + 1);

      try
      {
        return Factory.GetDatabase(name);
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// A repeat of a known command key calls DecreaseContingencyLevel on the new entry, gives it
    /// the earlier entry's Number and replaces the old entry. A new key gets the next number by
    /// count: with two entries stored, the third gets Number 3.
    /// </summary>
    public void AddContingencyEntry(ContingencyEntry entry)
    {
      if (this.entries.ContainsKey(entry.CommandKey))
      {
        entry.DecreaseContingencyLevel();
        entry.Number = this.entries[entry.CommandKey].Number;
        this.entries[entry.CommandKey] = entry;
      }
      else
      {
        entry.Number = this.entries.Keys.Count + 1;
        this.entries.Add(entry.CommandKey, entry);
      }
    }

    /// <summary>
    /// Returns None for an empty key or one with no entry. The four-argument overload treats None
    /// as no decision yet.
    /// </summary>
    public CollisionBehavior GetBehavior(string commandKey)
    {
      if (!string.IsNullOrEmpty(commandKey) && this.entries.ContainsKey(commandKey))
      {
        return this.entries[commandKey].Behavior;
      }

      return CollisionBehavior.None;
    }

    /// <summary>
    /// Default policy: upgrade mode overwrites on collision, and any other mode keeps what exists.
    /// </summary>
    public CollisionBehavior GetBehavior()
    {
      return this.mode == InstallMode.Upgrade ? CollisionBehavior.Overwrite : CollisionBehavior.Keep;
    }

    /// <summary>
    /// Resolves behavior in this order: a behavior already recorded for the command key wins. Next
    /// comes the command's own behavior, with None falling back to the mode default. With no
    /// command but a package entry and a prefix, the entry's item mode is read through
    /// BehaviourOptions. Otherwise the mode default applies.
    /// </summary>
    public CollisionBehavior GetBehavior(string commandKey, ICommand command, string collisionPrefix, PackageEntry entry = null)
    {
      CollisionBehavior behavior = this.GetBehavior(commandKey);
      if (behavior != CollisionBehavior.None)
      {
        return behavior;
      }

      if (command != null)
      {
        CollisionBehavior commandBehavior = command.CollisionBehavior;

        if (commandBehavior == CollisionBehavior.None)
        {
          return mode == InstallMode.Upgrade ? CollisionBehavior.Overwrite : CollisionBehavior.Keep;
        }

        return command.CollisionBehavior;
      }

      if (entry != null && !string.IsNullOrEmpty(collisionPrefix))
      {
        BehaviourOptions options = new BehaviourOptions(entry.Properties, collisionPrefix);
        switch (options.ItemMode)
        {
          case Install.Utils.InstallMode.Overwrite:
            return CollisionBehavior.Overwrite;
          case Install.Utils.InstallMode.Skip:
            return CollisionBehavior.Keep;
          default:
            return this.mode == InstallMode.Upgrade ? CollisionBehavior.Overwrite : CollisionBehavior.Keep;
        }
      }

      return this.mode == InstallMode.Upgrade ? CollisionBehavior.Overwrite : CollisionBehavior.Keep;
    }

    /// <summary>
    /// Returns a new list, so callers can add or remove entries without changing the stored map;
    /// the entry objects themselves are shared.
    /// </summary>
    public List<ContingencyEntry> GetContingencyEntries()
    {
      List<ContingencyEntry> entries = new List<ContingencyEntry>();
      foreach (var entry in this.entries.Values)
      {
        entries.Add(entry);
      }

      return entries;
    }
  }
}
