// Stand-in for the CMS host's Sitecore.Collections.FieldList: field values of an item by field ID; a value added
// again for the same field replaces the earlier one.
using System.Collections;
using System.Collections.Generic;
using Sitecore.Data;

namespace Sitecore.Collections
{
  public class FieldList : IEnumerable<KeyValuePair<ID, string>>
  {
    private readonly Dictionary<ID, string> values = new Dictionary<ID, string>();

    public int Count
    {
      get { return values.Count; }
    }

    public string this[ID fieldID]
    {
      get
      {
        string value;
        return values.TryGetValue(fieldID, out value) ? value : null;
      }
    }

    public void Add(ID fieldID, string value)
    {
      values[fieldID] = value;
    }

    public void Remove(ID fieldID)
    {
      values.Remove(fieldID);
    }

    public IEnumerator<KeyValuePair<ID, string>> GetEnumerator()
    {
      return values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
