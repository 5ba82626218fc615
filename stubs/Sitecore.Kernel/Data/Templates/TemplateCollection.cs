// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateCollection: the templates of a database by ID.
using System.Collections.Generic;

namespace Sitecore.Data.Templates
{
  public class TemplateCollection
  {
    private readonly Dictionary<ID, Template> templates = new Dictionary<ID, Template>();

    public Template this[ID templateID]
    {
      get
      {
        Template template;
        return templateID != null && templates.TryGetValue(templateID, out template) ? template : null;
      }
    }

    public void Reset(Template[] templates)
    {
      this.templates.Clear();
      foreach (Template template in templates)
      {
        this.templates[template.ID] = template;
      }
    }
  }
}
