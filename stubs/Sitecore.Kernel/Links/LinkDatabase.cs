// Stand-in for the CMS host's Sitecore.Links.LinkDatabase: the links between items, kept in the v6 Links table of the
// database of the item asked about (the stand-in reads it; the host writes it as items are saved).
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Data.Items;

namespace Sitecore.Links
{
  public class LinkDatabase
  {
    // The links to the item from other items.
    public ItemLink[] GetReferers(Item item)
    {
      List<ItemLink> links = new List<ItemLink>();
      SqlDataApi api = item.Database.GetDataProviders().OfType<SqlDataProvider>().First().Api;
      using (DataProviderReader reader = api.CreateReader("SELECT {0}SourceItemID{1} FROM {0}Links{1} WHERE {0}TargetDatabase{1} = {2}database{3} " +
        "AND {0}TargetItemID{1} = {2}itemId{3}", "database", item.Database.Name, "itemId", item.ID))
      {
        while (reader.Read())
        {
          links.Add(new ItemLink(ID.Parse(api.GetGuid(0, reader))));
        }
      }
      return links.ToArray();
    }

    public void Rebuild(Database database)
    {
      throw new NotImplementedException("The link database is not in the stand-in yet.");
    }
  }
}
