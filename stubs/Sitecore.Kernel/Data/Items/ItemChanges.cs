// Stand-in for the CMS host's Sitecore.Data.Items.ItemChanges: what one save of an item changes, its properties
// ("name", "template", "master") by name and its fields.
using System.Collections.Generic;

namespace Sitecore.Data.Items
{
  public class ItemChanges
  {
    private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

    public FieldChangeList FieldChanges { get; } = new FieldChangeList();

    public bool HasPropertiesChanged
    {
      get { return properties.Count > 0; }
    }

    public bool HasFieldsChanged
    {
      get { return FieldChanges.Count > 0; }
    }

    public object GetPropertyValue(string name)
    {
      object value;
      return properties.TryGetValue(name, out value) ? value : null;
    }

    public void SetPropertyValue(string name, object value)
    {
      properties[name] = value;
    }
  }
}
