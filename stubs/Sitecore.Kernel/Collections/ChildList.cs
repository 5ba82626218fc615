// Stand-in for the CMS host's Sitecore.Collections.ChildList: an item's children as they were when it was got.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Items;

namespace Sitecore.Collections
{
  public class ChildList : IEnumerable<Item>
  {
    private readonly List<Item> items;

    internal ChildList(Item parent, IDList childIDs)
    {
      items = childIDs.Select(id => parent.Database.GetItem(id, parent.Language)).Where(child => child != null).ToList();
    }

    public int Count
    {
      get { return items.Count; }
    }

    public Item this[string name]
    {
      get { return items.Find(child => string.Equals(child.Name, name, StringComparison.OrdinalIgnoreCase)); }
    }

    public IEnumerator<Item> GetEnumerator()
    {
      return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public Item this[Data.ID itemID]
    {
      get { return items.Find(child => child.ID == itemID); }
    }

    public Item[] ToArray()
    {
      return items.ToArray();
    }
  }
}
