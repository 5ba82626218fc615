// Stand-in for the CMS host's Sitecore.Data.Templates.Template: a template with its sections, fields and base templates.
using System.Collections.Generic;

namespace Sitecore.Data.Templates
{
  public partial class Template
  {
    private readonly TemplateCollection owner;
    private readonly List<TemplateSection> sections = new List<TemplateSection>();
    private ID[] baseIDs = new ID[0];

    private Template(string name, ID id, TemplateCollection owner)
    {
      Name = name;
      ID = id;
      FullName = name;
      this.owner = owner;
    }

    public ID ID { get; }

    public string Name { get; }

    public string FullName { get; private set; }

    public ID[] BaseIDs
    {
      get { return (ID[])baseIDs.Clone(); }
    }

    // The fields of its sections, then (with includeBaseFields) those of its base templates found in its collection.
    public TemplateField[] GetFields(bool includeBaseFields)
    {
      List<TemplateField> fields = new List<TemplateField>();
      foreach (TemplateSection section in sections)
      {
        fields.AddRange(section.GetFields());
      }
      if (includeBaseFields)
      {
        foreach (ID baseID in baseIDs)
        {
          Template baseTemplate = owner[baseID];
          if (baseTemplate != null && baseTemplate != this)
          {
            fields.AddRange(baseTemplate.GetFields(true));
          }
        }
      }
      return fields.ToArray();
    }
  }
}
