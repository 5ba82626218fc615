/*
 * Walks two item trees side by side, an older one and a newer one, and carries over the
 * differences that the expected-value dumps show to be local edits rather than shipped changes.
 * ApplyChanges clears the three message lists, keeps both roots for path shortening and starts the
 * recursion. The recursion compares names, templates and field values, pairs up the children and
 * hands each difference to a handler. The handlers check the source dumps, which record what the
 * old tree originally held, and the target dump, which records what the new tree originally held,
 * to decide whether to ignore, apply, copy, recycle or report. Results are read afterwards through
 * Changes, Collisions and Errors, and FieldsToIgnore must be filled before ApplyChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Events;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;

namespace Sitecore.V6DBConversion.Merging
{
  public class TreeMerger
  {
    /// <summary>
    /// Checked only by the assertion in ApplyChangesRec.
    /// </summary>
    private readonly MergeMode _mode;
    private readonly List<ID> _fieldsToIgnore = new List<ID>();
    private readonly ItemDump[] _sources;
    private readonly ItemDump _target;
    /// <summary>
    /// These are the roots of the current ApplyChanges call; GetShortPath uses them to decide which
    /// tree an item belongs to.
    /// </summary>
    private Item _sourceItem;
    private Item _targetItem;
    /// <summary>
    /// These lists are refilled on each ApplyChanges call: applied edits, conflicts left untouched,
    /// and failures or template mismatches.
    /// </summary>
    private readonly List<string> _changes = new List<string>();
    private readonly List<string> _collisions = new List<string>();
    private readonly List<string> _errors = new List<string>();

    public TreeMerger(MergeMode mode, ItemDump[] sources, ItemDump target)
    {
      _mode = mode;
      _sources = sources;
      _target = target;
    }

    public void ApplyChanges(Item oldVersion, Item newVersion)
    {
      _sourceItem = oldVersion;
      _targetItem = newVersion;
      _changes.Clear();
      _collisions.Clear();
      _errors.Clear();

      ApplyChangesRec(oldVersion, newVersion);
    }

    protected void ApplyChangesRec(Item oldVersion, Item newVersion)
    {
      Assert.ArgumentNotNull(oldVersion, "oldVersion");
      Assert.ArgumentNotNull(newVersion, "newVersion");
      // ID mode pairs items across two databases, so two trees from the same database are
      // rejected.
      Assert.IsFalse(_mode == MergeMode.ID && oldVersion.Database.Name == newVersion.Database.Name,
                     "If databases are equal, 'ID' merging mode cannot be used");

      // Names that differ only in letter case count as equal.
      if (string.Compare(oldVersion.Name, newVersion.Name, true) != 0)
      {
        HandleItemNameChanged(oldVersion, newVersion);
      }

      if (oldVersion.TemplateID != newVersion.TemplateID)
      {
        HandleItemTemplateChanged(oldVersion, newVersion.TemplateName);
      }

      // Fields of items based on the Folder template are not compared, but their children are
      // still walked.
      if (oldVersion.TemplateID != TemplateIDs.Folder)
      {
        //processing with field changes
        foreach (Field field in oldVersion.Fields)
        {
          if (!_fieldsToIgnore.Contains(field.ID))
          {
            //performing in case when field isn't ignored
            var corrField = newVersion.Fields[field.ID];
            // A field missing from the new item counts as changed only if the old field has a
            // value.
            if (corrField == null)
            {
              if (field.HasValue)
              {
                HandleFieldChanged(oldVersion, newVersion, field.ID);
              }
            }
            else
            {
              // The comparison ignores case, so a value that differs only in letter case is not
              // carried over.
              if (string.Compare(field.Value, corrField.Value, true) != 0)
              {
                HandleFieldChanged(oldVersion, newVersion, field.ID);
              }
            }
          }
        }
      }

      // Children are paired first by ID, then any unmatched old children by name. matchedIds stops
      // one new child from being paired twice; for example, a second old child with the same name
      // finds that new child already taken and is treated as unassociated.
      var oldVersionChildrenWithoutCounterparts = new List<Item>();

      var matchedIds = new List<ID>();

      foreach (Item oldChild in oldVersion.Children)
      {
        var correspondingChild = newVersion.Children[oldChild.ID];

        if (correspondingChild != null)
        {
          ApplyChangesRec(oldChild, correspondingChild);
          matchedIds.Add(correspondingChild.ID);
        }
        else
        {
          oldVersionChildrenWithoutCounterparts.Add(oldChild);
        }
      }

      foreach (Item oldChild in oldVersionChildrenWithoutCounterparts)
      {
        var correspondChild = newVersion.Children[oldChild.Name];
        if (correspondChild == null || matchedIds.Contains(correspondChild.ID))
        {
          HandleItemHasNoAssociation(oldChild, newVersion);
        }
        else
        {
          ApplyChangesRec(oldChild, correspondChild);
          matchedIds.Add(correspondChild.ID);
        }
      }

      // New children still unpaired after both passes are handled against the old parent.
      foreach (Item newChild in newVersion.Children)
      {
        if (!matchedIds.Contains(newChild.ID))
        {
          HandleItemHasNoAssociation(newChild, oldVersion);
        }
      }
    }

    #region Handling changes

    /// <summary>
    /// This only reports; a template difference is never applied. No report is made when any source
    /// dump still records the old item's current template.
    /// </summary>
    private void HandleItemTemplateChanged(Item item, string newTemplateName)
    {
      //check if it was expected
      var itemTemplateExpected = Array.Exists(_sources, itemDump => itemDump.ItemTemplateExpected(item));

      if (itemTemplateExpected)
      {
        return;
      }

      var message = "Item '{0}' has different templates. '{1}' database: '{2}'; 'core' database: '{3}'".FormatWith(
        GetShortPath(item), item.Database.Name, item.TemplateName, newTemplateName);

      _errors.Add(message);
    }

    /// <summary>
    /// item comes from the old tree and coreItem is its counterpart in the new tree. If a source
    /// dump still holds the old name, the old item was not renamed locally and nothing is done. If
    /// the target dump no longer matches the new item's name, both sides changed and a collision is
    /// logged. Otherwise the local name is written onto the new item.
    /// </summary>
    private void HandleItemNameChanged(Item item, Item coreItem)
    {
      //this situation is usual
      var changeWasExpected = Array.Exists(_sources, itemDump => itemDump.ItemNameExpected(item));

      if (changeWasExpected)
      {
        return;
      }

      // check that change is expected
      var renameWasExpected = _target.ItemNameExpected(coreItem);

      if (!renameWasExpected)
      {
        _collisions.Add("Item '{0}' has name '{1}' in core database".FormatWith(GetShortPath(item), coreItem.Name));

        return;
      }

      try
      {
        var message = "Item '{0}' has been renamed to '{1}'".FormatWith(GetShortPath(coreItem), item.Name);

        using (new OptimizationContext())
        {
          coreItem.Editing.BeginEdit();
          // Saving this edit leaves the item's statistics fields unchanged.
          coreItem.RuntimeSettings.ReadOnlyStatistics = true;
          coreItem.Name = item.Name;
          coreItem.Editing.EndEdit();
        }
        _changes.Add(message);
      }
      catch (Exception e)
      {
        AddError("Failed to rename item {0}".FormatWith(GetShortPath(coreItem)), e);
      }
    }

    /// <summary>
    /// Items in the "core" database are recycled only when every source dump lists them. Items in
    /// other databases are copied under relatedParent when no source dump lists them but some
    /// source dump lists their parent, that is, an item added below a dumped item.
    /// </summary>
    private void HandleItemHasNoAssociation(Item item, Item relatedParent)
    {
      // if it's default core database - remove it
      var deleteMode = item.Database.Name == "core";

      if (deleteMode)
      {
        if (Array.TrueForAll(_sources, dump => dump.ItemPresent(item)))
        {
          try
          {
            var message = "Item {0} has been removed".FormatWith(GetShortPath(item));
            item.Recycle();
            _changes.Add(message);
          }
          catch (Exception e)
          {
            AddError("Failed to recycle item {0}".FormatWith(GetShortPath(item)), e);
          }
        }

        return;
      }

      // in other mode - copy it to default database
      // but the parent item must exist in one of the sources

      var itemInSources = Array.Exists(_sources, dump => dump.ItemPresent(item));

      var parentExist = Array.Exists(_sources, dump => dump.ItemPresent(item.Parent));

      if ((!itemInSources) && parentExist)
      {
        try
        {
          var message = "Item {0} has been copied to 'core' database".FormatWith(GetShortPath(item));

          ItemUtil.CopyItem(item, relatedParent, true, true);

          _changes.Add(message);
        }
        catch (Exception e)
        {
          AddError("Failed to copy item {0}".FormatWith(GetShortPath(item)), e);
        }
      }
    }

    /// <summary>
    /// Nothing is done if any source dump still matches the old field. If the target dump holds the
    /// new item but no longer matches its field, both sides differ from their dumps and a collision
    /// is logged. If the new item is not in the target dump at all, the value is copied over.
    /// </summary>
    private void HandleFieldChanged(Item item, Item coreItem, ID fieldId)
    {
      bool changeWasExpected = Array.Exists(_sources, dump => dump.FieldValueExpected(item, fieldId));

      if (changeWasExpected)
        return;

      if (_target.ItemPresent(coreItem) && !_target.FieldValueExpected(coreItem, fieldId))
      {
        string message = "In item '{0}', field '{1}' has different values: '{2}' in source item, '{3}' - in 'core' database".FormatWith(GetShortPath(item), item.Fields[fieldId].Name, GetShortValue(item[fieldId]), GetShortValue(coreItem[fieldId]));
        _collisions.Add(message);
        return;
      }

      try
      {
        var coreField = coreItem.Fields[fieldId];
        // The change message uses the old item's field name when the new item lacks the field or
        // its name is empty.
        var fieldName = coreField == null ? string.Empty : coreField.Name;
        if(fieldName == string.Empty)
          fieldName = item.Fields[fieldId].Name;
        var message = "In item '{0}', value of the field '{1}' has been changed from '{2}' to '{3}'".FormatWith(
          GetShortPath(coreItem), fieldName, coreItem[fieldId], item[fieldId]);

        coreItem.Editing.BeginEdit();
        coreItem.RuntimeSettings.ReadOnlyStatistics = true;
        coreItem[fieldId] = item[fieldId];
        coreItem.Editing.EndEdit();

        _changes.Add(message);
      }
      catch (Exception e)
      {
        AddError("Failed to edit item {0}".FormatWith(GetShortPath(item)), e);
      }
    }

    #endregion

    #region Auxiliary methods

    /// <summary>
    /// Every message goes to Errors, but only messages that come with an exception are written to
    /// the log.
    /// </summary>
    private void AddError(string message, Exception e)
    {
      _errors.Add(message);
      if (e != null)
      {
        Log.Error(message, e, this);
      }
    }

    /// <summary>
    /// Values of 49 characters or more are cut to 45 characters plus "...", so a 60-character value
    /// shows as 48 characters. Values of 48 characters or fewer are returned unchanged.
    /// </summary>
    private static string GetShortValue(string value)
    {
      const int maxLength = 48;
      const int cropLength = 45;
      if (value.Length >= maxLength + 1)
      {
        return value.Substring(0, cropLength) + "...";
      }

      return value;
    }

    /// <summary>
    /// An item counts as part of the source tree when it shares the source root's database and path
    /// prefix; otherwise the target root is used. The chosen root's parent path is removed, so with
    /// root ".../Html Editor Profiles/Rich Text Full" the item ".../Rich Text Full/Toolbar 1"
    /// becomes "/Rich Text Full/Toolbar 1". A root with no parent leaves the full path.
    /// </summary>
    private string GetShortPath(Item item)
    {
      string path = item.Paths.FullPath;
      var baseRoot = (item.Database.Name == _sourceItem.Database.Name && item.Paths.FullPath.StartsWith(_sourceItem.Paths.FullPath)) ? _sourceItem : _targetItem;
      if (baseRoot.Parent == null)
      {
        return path;
      }

      var parent = baseRoot.Parent;

      var parentPath = parent.Paths.FullPath;
      if (path.StartsWith(parentPath, StringComparison.InvariantCultureIgnoreCase))
      {
        return path.Substring(parentPath.Length);
      }

      return path;
    }

    /// <summary>
    /// Returns the live list, so callers add IDs to it before ApplyChanges.
    /// </summary>
    public List<ID> FieldsToIgnore
    {
      get { return _fieldsToIgnore; }
    }

    public List<string> Collisions
    {
      get { return _collisions; }
    }

    public List<string> Changes
    {
      get { return _changes; }
    }

    public List<string> Errors
    {
      get { return _errors; }
    }

    #endregion
  }
}
