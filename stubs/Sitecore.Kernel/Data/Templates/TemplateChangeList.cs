// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateChangeList: the field changes that moving an item to
// another template (Target) brings.
using System.Collections.Generic;

namespace Sitecore.Data.Templates
{
  public partial class TemplateChangeList
  {
    public TemplateChangeList(Template target)
    {
      Target = target;
    }

    public Template Target { get; }

    public List<TemplateChange> Changes { get; } = new List<TemplateChange>();
  }
}
