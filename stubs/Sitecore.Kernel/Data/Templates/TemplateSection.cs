// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateSection: a section of a template and its fields.
using System.Collections.Generic;

namespace Sitecore.Data.Templates
{
  public partial class TemplateSection
  {
    private readonly List<TemplateField> fields = new List<TemplateField>();

    private TemplateSection(string name, ID id)
    {
      Name = name;
      ID = id;
    }

    public ID ID { get; }

    public string Name { get; }

    public string Control { get; private set; }

    public bool HideFields { get; private set; }

    public bool HiddenByDefault { get; private set; }

    public string Icon { get; private set; }

    public int Sortorder { get; private set; }

    public TemplateField[] GetFields()
    {
      return fields.ToArray();
    }
  }
}
