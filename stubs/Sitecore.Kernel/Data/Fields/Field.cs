// Stand-in for the CMS host's Sitecore.Data.Fields.Field: a field of an item. Setting or resetting it needs the item in
// editing mode; setting null resets it. Its shared and unversioned flags and its type come from the item's template; a
// field of type "attachment" keeps its value in the Blobs table, the field holding the blob's ID.
using System.IO;
using Sitecore.Data.Items;

namespace Sitecore.Data.Fields
{
  public class Field
  {
    internal Field(ID fieldID, Item item)
    {
      ID = fieldID;
      Item = item;
    }

    public ID ID { get; }

    public Item Item { get; }

    // Its name among the fields of the item's template, "" where the template has no such field.
    public string Name
    {
      get
      {
        Templates.TemplateField definition = Item.Template == null ? null : System.Array.Find(Item.Template.GetFields(true), f => f.ID == ID);
        return definition == null ? string.Empty : definition.Name;
      }
    }

    public string Value
    {
      get { return GetValue(true, true); }
      set { Item.Editing.SetField(ID, value, value == null); }
    }

    // The item's own value; else, where allowed, the value its template's standard values item holds; else, where
    // allowed, the default "". Null where none of these is allowed and found.
    public string GetValue(bool allowStandardValue, bool allowDefaultValue)
    {
      string value = Item.InnerData.Fields[ID];
      if (value == null && allowStandardValue)
      {
        Item templateItem = Item.Database.GetItem(Item.TemplateID, Item.Language);
        Item standardValues = templateItem == null ? null : new TemplateItem(templateItem).StandardValues;
        value = standardValues == null ? null : standardValues.InnerData.Fields[ID];
      }
      return value == null && allowDefaultValue ? string.Empty : value;
    }

    public Database Database
    {
      get { return Item.Database; }
    }

    public bool Shared
    {
      get { return Definition != null && Definition.IsShared; }
    }

    public bool Unversioned
    {
      get { return Definition != null && Definition.IsUnversioned; }
    }

    public bool IsBlobField
    {
      get { return Definition != null && string.Equals(Definition.Type, "attachment", System.StringComparison.OrdinalIgnoreCase); }
    }

    private Templates.TemplateField Definition
    {
      get { return Item.Template == null ? null : System.Array.Find(Item.Template.GetFields(true), f => f.ID == ID); }
    }

    public void SetBlobStream(Stream stream)
    {
      System.Guid blobID = System.Guid.NewGuid();
      Item.Database.DataManager.SetBlobStream(stream, blobID);
      Value = blobID.ToString("B").ToUpperInvariant();
    }

    // Drops the item's own value, so that the standard value shows.
    public void Reset()
    {
      Item.Editing.SetField(ID, null, true);
    }

    // Whether the item holds a value of its own.
    public bool HasValue
    {
      get { return Item.InnerData.Fields[ID] != null; }
    }
  }
}
