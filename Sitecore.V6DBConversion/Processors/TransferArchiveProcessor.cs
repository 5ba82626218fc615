namespace Sitecore.V6DBConversion.Processors
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using Sitecore.Configuration;
  using Sitecore.Data;
  using Sitecore.Data.Archiving;
  using Sitecore.Data.Events;
  using Sitecore.Data.Items;
  using Sitecore.Data.Managers;
  using Sitecore.Diagnostics;
  using Sitecore.Security.Accounts;
  using Sitecore.StringExtensions;

  /// <summary>
  /// The transfer operation
  /// </summary>
  public class TransferArchiveProcessor  {
    /// <summary>
    /// Archive template ID
    /// </summary>
    private static readonly ID ArchiveItemTemplateId = ID.Parse("{BF2B8DA2-3CBA-485D-8F85-3788B8AFBDBF}");

    /// <summary>
    /// Output destination
    /// </summary>
    private IOutput _output;

    #region Config parameters
     /// <summary>
    /// Delete converted items
    /// </summary>
    private bool _deleteConverted;

    /// <summary>
    /// Delete conflicted items
    /// </summary>
    protected bool _deleteConflicted;

    /// <summary>
    /// Delete converted items
    /// </summary>
    public bool DeleteConverted {
      set { _deleteConverted = value; }
    }

    /// <summary>
    /// Delete conflicted items
    /// </summary>
    public bool DeleteConflicted {
      set { _deleteConflicted = value; }
    }

    /// <summary>
    /// Database name mapping
    /// </summary>
    public NameValueCollection DatabaseNameMapping {
      set { _databaseMapping = value; }
    }
    #endregion

    /// <summary>
    /// Name of the archive
    /// </summary>
    private string _archiveName;

    /// <summary>
    /// Database name -> archive mapping
    /// </summary>
    private Dictionary<string, Archive> _archives;

    /// <summary>
    /// Database name mapping
    /// </summary>
    private NameValueCollection _databaseMapping = new NameValueCollection();

    /// <summary>
    /// Observed errors
    /// </summary>
    private List<string> _errors = new List<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="TransferArchiveProcessor"/> class.
    /// </summary>
    /// <param name="output">The output.</param>
    public TransferArchiveProcessor(IOutput output) {
      _output = output;
    }

    /// <summary>
    /// Transfers the archive items.
    /// </summary>
    /// <param name="archiveDb">The archive db. Contains items that was archived by old procedure</param>
    /// <param name="archiveName">Name of the archive.</param>
    public ProcessingResult Process(Database archiveDb, string archiveName) {
      _archiveName = archiveName;
      _archives = new Dictionary<string, Archive>();
      foreach (Database db in Factory.GetDatabases()) {
        Archive archive = ArchiveManager.GetArchive(archiveName, db);
        if (archive != null) {
          _archives.Add(db.Name.ToLower(), archive);
        }
      }

      bool indexingState = Settings.Indexing.Enabled;
      try
      {
          Settings.Indexing.Enabled = false;

          Item root = archiveDb.SelectSingleItem("sitecore/content");
          if (root == null)
          {
              return ProcessingResult.Skipped;
          }

          using (new EventDisabler())
          {
              using (new OptimizationContext())
              {
                  this.FillArchiveRec(root, true);
              }
          }
      }
      finally
      {
          Settings.Indexing.Enabled = indexingState;
      }

      return ProcessingResult.Successed;
    }

    /// <summary>
    /// Tests whether the item is available in the archive
    /// </summary>
    /// <param name="dbName">Target database name</param>
    /// <param name="itemId">Item ID</param>
    /// <returns>True if at least one wrsion of the item is in the archive</returns>
    private bool IsAlreadyInArchive(string dbName, ID itemId)
    {
        dbName = dbName.ToLower();
        if (!_archives.ContainsKey(dbName))
        {
            return false;
        }

        ArchiveQuery query = new ArchiveQuery {ItemId = itemId};
        var result = _archives[dbName].GetEntries(query, 0, 1);

        var enumerator = result.GetEnumerator();
        return enumerator.MoveNext();
    }

    private void FillArchiveRec(Item item, bool root) {
      if (item.TemplateID != ArchiveItemTemplateId) {
        if (root) {
          foreach (Item childItem in item.Children) {
            FillArchiveRec(childItem, true);
          }
        }
        return;
      }

      string itemIdString = item["item id"];
      string databaseName = item["database name"];
      string databaseMapping = _databaseMapping.Get(databaseName);
      if (!string.IsNullOrEmpty(databaseMapping)) {
        databaseName = databaseMapping;
      }

      if (root) {
          ID itemId = ID.Parse(itemIdString, ID.Null);
          if (itemId != ID.Null && IsAlreadyInArchive(databaseName, itemId))
          {
              return;
          }

          WriteInfo("Parsing archive item '{0}'".FormatWith(item.Paths.FullPath));
      }

      Database itemDb = Factory.GetDatabase(databaseName, false);
      if (itemDb == null) {
        WriteError("Cannot find database '{0}'".FormatWith(databaseName), true);
        return;
      }

      if (!_archives.ContainsKey(databaseName.ToLower())) {
        WriteError("Cannot find archive '{0}' at database '{1}'".FormatWith(_archiveName, itemDb.Name));
        return;
      }

      Archive itemArchive = _archives[databaseName.ToLower()];

      Item existingItem = itemDb.GetItem(ID.Parse(itemIdString, ID.Null));
      if (existingItem != null) {
        if (!_deleteConflicted) {
          WriteError("Cannot convert archive entry since the item already exists. Name: '{0}', ID: '{1}', Database: '{2}'".FormatWith(item.Name, itemIdString, itemDb.Name));
          return;
        }

        try {
          existingItem.Delete();
        }
        catch (Exception ex) {
          WriteError("Failed to delete conflicted item. Name: '{0}', ID: '{1}', Database: '{2}'".FormatWith(existingItem.Name, itemIdString, itemDb.Name));
          Log.Error("Error while deleing item", ex, this);
          return;
        }

        WriteInfo("Conflicted item has been deleted");
      }

      string xml = item["item Xml"];
      ID parentId = ID.Parse(item["Parent ID"], ID.Null);

      // Check whether the parent exists. Create a tmp if not
      bool parentExisted = true;
      Item parentItem = itemDb.GetItem(parentId);
      Assert.IsTrue(root || parentItem != null, "Parent item should be created for that point");
      if (parentItem == null) {
        parentItem = GetTemporaryItem(itemDb, parentId);
        parentExisted = false;
      }

      try {
        Item pasted = ItemSerializer.PasteItemXml(xml, parentItem, false, PasteMode.Overwrite);
        if (pasted == null) {
            WriteError("Failed to deserialize an item. Name '{0}', ID: '{1}', Archive: '{2}".FormatWith(item.Name, itemIdString, item.Database.Name));
          return;
        }

        // first - fill children
        try {
          foreach (Item child in item.Children) {
            FillArchiveRec(child, false);
          }

        if (root) {
          string userName = item["User name"];
          UserSwitcher userSwitcher = null;
          if (!StringExtensions.IsNullOrEmpty(userName))
              userSwitcher = new UserSwitcher(userName, false);

          try {
              itemArchive.ArchiveItem(pasted);
          }
          finally {
            if (userSwitcher != null)
              userSwitcher.Dispose();
          }

          RefreshItem(ref pasted);
          if (pasted != null) {
            WriteError("Failed to archive an item");
            return;
          }

          if (_deleteConverted) {
            try {
              item.Delete();
            }
            catch (Exception ex) {
              _output.Error("Failed to delete archive item, ID: " + item.ID, ex);
            }
          }
        }
        }
        catch (Exception) {
          if (pasted != null) {
            pasted.Delete();
          }
          throw;
        }
      }
      finally {
        if (!parentExisted) {
          parentItem.Delete();
        }
      }
    }

    /// <summary>
    /// Creates an item in the database that has no equal archive entry
    /// </summary>
    /// <param name="database">The database.</param>
    /// <param name="id">The id.</param>
    /// <returns>An item.</returns>
    private Item GetTemporaryItem(Database database, ID id)
    {
      Item rootItem = database.GetItem("sitecore/content") ?? database.GetRootItem();
      return ItemManager.AddFromTemplate("Archive migration", TemplateIDs.Folder, rootItem, id);
    }

    /// <summary>
    /// Outputs error
    /// </summary>
    /// <param name="text">Text of the error</param>
    private void WriteError(string text) {
      WriteError(text, false);
    }

    /// <summary>
    /// Wrtes info
    /// </summary>
    /// <param name="text">Text</param>
    private void WriteInfo(string text) {
      Log.Info(text, this);
      _output.Info(text);
    }

    /// <summary>
    /// Report an error
    /// </summary>
    /// <param name="text">Error text</param>
    /// <param name="filterDuplicates">
    /// if set to <c>true</c> do not report the error if it has been already reported.
    /// </param>
    private void WriteError(string text, bool filterDuplicates) {
      if (filterDuplicates && _errors.IndexOf(text) >= 0) {
        return;
      }

      _output.Error(text, null);

      if (filterDuplicates) {
        _errors.Add(text);
      }
    }

    /// <summary>
    /// Reloads the item from the database
    /// </summary>
    /// <param name="item">The item.</param>
    private void RefreshItem(ref Item item) {
                item = item.Database.GetItem(item.ID);
    }
  }
}
