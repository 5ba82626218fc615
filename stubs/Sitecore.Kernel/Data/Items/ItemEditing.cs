// Stand-in for the CMS host's Sitecore.Data.Items.ItemEditing: an item's editing mode; the field and property changes made
// in it are saved by EndEdit (with RuntimeSettings.SaveAll, all the item's field values). The stand-in keeps no statistics.
using Sitecore.Exceptions;

namespace Sitecore.Data.Items
{
  public class ItemEditing
  {
    private readonly Item item;
    private ItemChanges changes;

    internal ItemEditing(Item item)
    {
      this.item = item;
    }

    public bool IsEditing
    {
      get { return changes != null; }
    }

    public void BeginEdit()
    {
      changes = new ItemChanges();
    }

    public bool EndEdit()
    {
      ItemChanges saved = changes;
      changes = null;
      if (saved != null && item.RuntimeSettings.SaveAll)
      {
        foreach (System.Collections.Generic.KeyValuePair<ID, string> field in item.InnerData.Fields)
        {
          saved.FieldChanges.Add(new FieldChange(field.Key, item.Language, item.Version, field.Value, false));
        }
      }
      return saved == null || (!saved.HasFieldsChanged && !saved.HasPropertiesChanged) || item.Database.DataManager.SaveItem(item.InnerData.Definition, saved);
    }

    public void CancelEdit()
    {
      changes = null;
    }

    // Sets one of the item's properties ("name", "template", "master") for the save.
    internal void SetProperty(string name, object value)
    {
      if (changes == null)
      {
        throw new EditingNotAllowedException("Item '" + item.Paths.FullPath + "' is not in editing mode.");
      }
      changes.SetPropertyValue(name, value);
    }

    // Sets (or, with remove, drops) the item's own value of a field in its language and version.
    internal void SetField(ID fieldID, string value, bool remove)
    {
      if (changes == null)
      {
        throw new EditingNotAllowedException("Item '" + item.Paths.FullPath + "' is not in editing mode.");
      }
      if (remove)
      {
        item.InnerData.Fields.Remove(fieldID);
      }
      else
      {
        item.InnerData.Fields.Add(fieldID, value);
      }
      changes.FieldChanges.Add(new FieldChange(fieldID, item.Language, item.Version, value, remove));
    }

    // Saves the changes; the stand-in keeps no statistics fields, so the flags change nothing.
    public bool EndEdit(bool updateStatistics, bool silent)
    {
      return EndEdit();
    }
  }
}
