// Stand-in for the CMS host's Sitecore.Data.Items.FieldChange: a field value written, or removed, in one version of an item.
using Sitecore.Globalization;

namespace Sitecore.Data.Items
{
  public class FieldChange
  {
    public FieldChange(ID fieldID, Language language, Version version, string value, bool removeField)
    {
      FieldID = fieldID;
      Language = language;
      Version = version;
      Value = value;
      RemoveField = removeField;
    }

    public ID FieldID { get; }

    public Language Language { get; }

    public Version Version { get; }

    public string Value { get; }

    public bool RemoveField { get; }
  }
}
