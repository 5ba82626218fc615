// Stand-in for the CMS host's Sitecore.Data.Serialization.ObjectModel.SyncField: one field of a serialized item.
namespace Sitecore.Data.Serialization.ObjectModel
{
  public class SyncField
  {
    public string FieldID { get; set; }

    public string FieldName { get; set; }

    public string FieldValue { get; set; }

    // ----field---- with field, name, key and content-length, a blank line, then the content.
    internal static SyncField ReadField(Tokenizer reader)
    {
      reader.NextLine();
      var headers = reader.ReadHeaders();
      SyncField field = new SyncField { FieldID = headers["field"] ?? string.Empty, FieldName = headers["name"] ?? string.Empty };
      field.FieldValue = reader.ReadContent(int.Parse(headers["content-length"] ?? "0"));
      reader.SkipBlankLines();
      return field;
    }
  }
}
