// Stand-in for the CMS host's Sitecore.Data.IDTables.IDTableEntry: a key, under a prefix, mapped to an ID.
using Sitecore.Data;

namespace Sitecore.Data.IDTables
{
  public class IDTableEntry
  {
    public IDTableEntry(string prefix, string key, ID id, ID parentID, string customData)
    {
      Prefix = prefix;
      Key = key;
      ID = id;
      ParentID = parentID;
      CustomData = customData;
    }

    public string Prefix { get; }

    public string Key { get; }

    public ID ID { get; }

    public ID ParentID { get; }

    public string CustomData { get; }
  }
}
