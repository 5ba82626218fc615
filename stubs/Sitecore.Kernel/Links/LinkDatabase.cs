// Stand-in for the CMS host's Sitecore.Links.LinkDatabase: the links between items, kept in the v6 Links table of the
// database of the item asked about (the stand-in reads it and writes it anew on Rebuild; the host also writes it as items
// are saved).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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

    // Writes the database's links anew: one for each ID in a field value of its items that names one of its items.
    public void Rebuild(Database database)
    {
      SqlDataApi api = database.GetDataProviders().OfType<SqlDataProvider>().First().Api;
      List<object[]> values = new List<object[]>();
      foreach (string table in new[] { "SharedFields", "UnversionedFields", "VersionedFields" })
      {
        string language = table == "SharedFields" ? "{4}{4}" : "{0}Language{1}";
        string version = table == "VersionedFields" ? "{0}Version{1}" : "0";
        using (DataProviderReader reader = api.CreateReader("SELECT {0}ItemId{1}, {0}FieldId{1}, {0}Value{1}, " + language + ", " + version + " FROM {0}" + table + "{1}"))
        {
          while (reader.Read())
          {
            values.Add(new object[] { ID.Parse(api.GetGuid(0, reader)), ID.Parse(api.GetGuid(1, reader)), api.GetString(2, reader), api.GetString(3, reader), api.GetInt(4, reader) });
          }
        }
      }
      api.Execute("DELETE FROM {0}Links{1} WHERE {0}SourceDatabase{1} = {2}database{3}", "database", database.Name);
      foreach (object[] value in values)
      {
        foreach (Match match in Regex.Matches((string)value[2], @"\{[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}\}"))
        {
          Item target = database.GetItem(ID.Parse(match.Value));
          if (target != null)
          {
            api.Execute("INSERT INTO {0}Links{1} ({0}ID{1}, {0}SourceDatabase{1}, {0}SourceItemID{1}, {0}SourceLanguage{1}, {0}SourceVersion{1}, {0}SourceFieldID{1}, " +
              "{0}TargetDatabase{1}, {0}TargetItemID{1}, {0}TargetLanguage{1}, {0}TargetPath{1}, {0}TargetVersion{1}) VALUES ({2}id{3}, {2}database{3}, {2}source{3}, " +
              "{2}language{3}, {2}version{3}, {2}field{3}, {2}database{3}, {2}target{3}, {2}language{3}, {2}path{3}, 0)",
              "id", Guid.NewGuid(), "database", database.Name, "source", value[0], "language", value[3], "version", value[4], "field", value[1],
              "target", target.ID, "path", target.Paths.FullPath);
          }
        }
      }
    }
  }
}
