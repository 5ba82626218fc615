// Stand-in for the CMS host's Sitecore.Collections.IDList: a list of IDs.
using System.Collections.Generic;
using Sitecore.Data;

namespace Sitecore.Collections
{
  public class IDList : List<ID>
  {
    public static IDList Build(ID[] ids)
    {
      IDList list = new IDList();
      list.AddRange(ids);
      return list;
    }
  }
}
