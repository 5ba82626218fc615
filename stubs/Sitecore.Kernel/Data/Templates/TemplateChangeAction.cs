// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateChangeAction: what a template change does to a field.
namespace Sitecore.Data.Templates
{
  public enum TemplateChangeAction
  {
    ChangeFieldID,
    DeleteField
  }
}
