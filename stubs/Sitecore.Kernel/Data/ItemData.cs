// Stand-in for the CMS host's Sitecore.Data.ItemData: what an item holds: its definition, language, version and field values.
using Sitecore.Collections;
using Sitecore.Globalization;

namespace Sitecore.Data
{
  public class ItemData
  {
    public ItemData(ItemDefinition definition, Language language, Version version, FieldList fields)
    {
      Definition = definition;
      Language = language;
      Version = version;
      Fields = fields;
    }

    public ItemDefinition Definition { get; }

    public Language Language { get; }

    public Version Version { get; }

    public FieldList Fields { get; }
  }
}
