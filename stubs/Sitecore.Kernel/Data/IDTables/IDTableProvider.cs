// Stand-in for the CMS host's Sitecore.Data.IDTables.IDTableProvider: the base of the stores that map keys to IDs.
using Sitecore.Data;

namespace Sitecore.Data.IDTables
{
  public abstract class IDTableProvider
  {
    public abstract void Add(IDTableEntry entry);

    public abstract IDTableEntry GetID(string prefix, string key);

    public abstract IDTableEntry[] GetKeys(string prefix, ID id);

    public abstract void Remove(string prefix, string key);
  }
}
