// Stand-in for the CMS host's Sitecore.Data.Templates.Template.Builder: builds a template from its items.
using System;
using System.Linq;

namespace Sitecore.Data.Templates
{
  public partial class Template
  {
    public class Builder
    {
      public Builder(string name, ID id, TemplateCollection owner)
      {
        Template = new Template(name, id, owner);
      }

      public Template Template { get; }

      public TemplateSection.Builder AddSection(string name, ID id)
      {
        TemplateSection.Builder builder = new TemplateSection.Builder(name, id);
        Template.sections.Add(builder.Section);
        return builder;
      }

      public void SetFullName(string fullName)
      {
        Template.FullName = fullName;
      }

      // "{ID}|{ID}": the IDs of the base templates.
      public void SetBaseIDs(string pipeSeparatedIDs)
      {
        Template.baseIDs = pipeSeparatedIDs.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
          .Where(ID.IsID).Select(ID.Parse).ToArray();
      }
    }
  }
}
