// Stand-in for the CMS host's Sitecore.Data.Managers.TemplateManager: what an item is to the templates.
using Sitecore.Data.Items;

namespace Sitecore.Data.Managers
{
  public static class TemplateManager
  {
    public static bool IsTemplate(Item item)
    {
      return item.TemplateID == TemplateIDs.Template;
    }

    // A template, or a section or field of one.
    public static bool IsTemplatePart(Item item)
    {
      return IsTemplate(item) || item.TemplateID == TemplateIDs.TemplateSection || item.TemplateID == TemplateIDs.TemplateField;
    }
  }
}
