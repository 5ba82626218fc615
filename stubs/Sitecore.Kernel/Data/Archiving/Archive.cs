// Stand-in for the CMS host's Sitecore.Data.Archiving.Archive: a named archive of a database, kept by its first SQL data
// provider (the Archive, ArchivedItems and ArchivedFields tables).
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Data.Items;

namespace Sitecore.Data.Archiving
{
  public class Archive
  {
    internal Archive(string name, Database database)
    {
      Name = name;
      Database = database;
    }

    public string Name { get; }

    public Database Database { get; }

    // The entries (archived items) of the archive, those of the query's item only where it names one; a page of them.
    public IEnumerable<ArchiveEntry> GetEntries(ArchiveQuery query, int pageIndex, int pageSize)
    {
      SqlDataProvider provider = Database.GetDataProviders().OfType<SqlDataProvider>().First();
      return provider.GetArchiveEntries(Name, query.ItemId).Skip(pageIndex * pageSize).Take(pageSize).ToList();
    }

    // Moves the item with its descendants into the archive.
    public void ArchiveItem(Item item)
    {
      Database.DataManager.ArchiveItem(item.InnerData.Definition, Name, item.Paths.FullPath);
    }
  }
}
