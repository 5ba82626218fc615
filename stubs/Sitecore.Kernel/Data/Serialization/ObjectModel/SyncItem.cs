// Stand-in for the CMS host's Sitecore.Data.Serialization.ObjectModel.SyncItem: a serialized item as read from its .item text.
using System.Collections.Generic;
using System.IO;

namespace Sitecore.Data.Serialization.ObjectModel
{
  public class SyncItem
  {
    private readonly List<SyncField> sharedFields = new List<SyncField>();
    private readonly List<SyncVersion> versions = new List<SyncVersion>();

    public string ID { get; set; }

    public string DatabaseName { get; set; }

    public string ItemPath { get; set; }

    public string ParentID { get; set; }

    public string Name { get; set; }

    public string MasterID { get; set; }

    public string TemplateID { get; set; }

    public List<SyncField> SharedFields
    {
      get { return sharedFields; }
    }

    public List<SyncVersion> Versions
    {
      get { return versions; }
    }

    // ----item---- with its headers (id, database, path, parent, name, master, template, ...) and a blank line,
    // then the shared fields, then the versions with their fields.
    public static SyncItem ReadItem(Tokenizer reader)
    {
      reader.SkipBlankLines();
      if (reader.Line != "----item----")
      {
        throw new InvalidDataException("A serialized item starts with ----item----, not: " + reader.Line);
      }
      reader.NextLine();
      var headers = reader.ReadHeaders();
      SyncItem item = new SyncItem
      {
        ID = headers["id"] ?? string.Empty,
        DatabaseName = headers["database"] ?? string.Empty,
        ItemPath = headers["path"] ?? string.Empty,
        ParentID = headers["parent"] ?? string.Empty,
        Name = headers["name"] ?? string.Empty,
        MasterID = headers["master"] ?? string.Empty,
        TemplateID = headers["template"] ?? string.Empty
      };
      reader.SkipBlankLines();
      while (reader.Line == "----field----")
      {
        item.SharedFields.Add(SyncField.ReadField(reader));
      }
      while (reader.Line == "----version----")
      {
        item.Versions.Add(SyncVersion.ReadVersion(reader));
      }
      return item;
    }
  }
}
