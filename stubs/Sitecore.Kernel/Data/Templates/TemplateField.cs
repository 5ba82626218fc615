// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateField: a field of a template, with its texts per language.
using System.Collections.Generic;
using Sitecore.Globalization;

namespace Sitecore.Data.Templates
{
  public partial class TemplateField
  {
    private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

    private TemplateField(string name, ID id, TemplateSection section)
    {
      Name = name;
      ID = id;
      Section = section;
    }

    public ID ID { get; }

    public string Name { get; }

    public TemplateSection Section { get; }

    public string Type { get; private set; }

    public int Sortorder { get; private set; }

    public string Source { get; private set; }

    public string Style { get; private set; }

    public string HelpLink { get; private set; }

    public bool IsShared { get; private set; }

    public bool IsUnversioned { get; private set; }

    public string Icon { get; private set; }

    public string DefaultValue { get; private set; }

    public bool ResetBlank { get; private set; }

    public string GetTitle(Language language) { return GetText("Title", language); }

    public string GetToolTip(Language language) { return GetText("ToolTip", language); }

    public string GetDescription(Language language) { return GetText("Description", language); }

    private string GetText(string kind, Language language)
    {
      string value;
      return texts.TryGetValue(kind + "/" + language, out value) ? value : null;
    }
  }
}
