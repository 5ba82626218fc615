// Stand-in for the CMS host's Sitecore.Data.Serialization.ObjectModel.SyncVersion: one language version of a serialized item.
using System.Collections.Generic;

namespace Sitecore.Data.Serialization.ObjectModel
{
  public class SyncVersion
  {
    private readonly List<SyncField> fields = new List<SyncField>();

    public string Language { get; set; }

    public string Version { get; set; }

    public string Revision { get; set; }

    public List<SyncField> Fields
    {
      get { return fields; }
    }

    // ----version---- with language, version and revision, a blank line, then its fields.
    internal static SyncVersion ReadVersion(Tokenizer reader)
    {
      reader.NextLine();
      var headers = reader.ReadHeaders();
      SyncVersion version = new SyncVersion
      {
        Language = headers["language"] ?? string.Empty,
        Version = headers["version"] ?? string.Empty,
        Revision = headers["revision"] ?? string.Empty
      };
      reader.SkipBlankLines();
      while (reader.Line == "----field----")
      {
        version.Fields.Add(SyncField.ReadField(reader));
      }
      return version;
    }
  }
}
