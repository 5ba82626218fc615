// Stand-in for the CMS host's Sitecore.Data.Items.ItemEditing: an item's editing mode; the field changes made in it are
// saved by EndEdit.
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
      return saved == null || !saved.HasFieldsChanged || item.Database.DataManager.SaveItem(item.InnerData.Definition, saved);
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
  }
}
