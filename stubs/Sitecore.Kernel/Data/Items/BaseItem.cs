// Stand-in for the CMS host's Sitecore.Data.Items.BaseItem: an item's field values by field name or ID.
using Sitecore.Collections;
using Sitecore.Data.Fields;

namespace Sitecore.Data.Items
{
  public abstract class BaseItem
  {
    public abstract FieldCollection Fields { get; }

    // The field's value, "" where the item has no such field.
    public string this[string fieldName]
    {
      get
      {
        Field field = Fields[fieldName];
        return field == null ? string.Empty : field.Value;
      }
      set { Fields[fieldName].Value = value; }
    }
  }
}
