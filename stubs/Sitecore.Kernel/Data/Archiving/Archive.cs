// Stand-in for the CMS host's Sitecore.Data.Archiving.Archive: a named archive of a database.
using System;
using System.Collections.Generic;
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

    public IEnumerable<ArchiveEntry> GetEntries(ArchiveQuery query, int pageIndex, int pageSize)
    {
      throw new NotImplementedException("Archive entries are not in the stand-in yet.");
    }

    public void ArchiveItem(Item item)
    {
      throw new NotImplementedException("Archiving is not in the stand-in yet.");
    }
  }
}
