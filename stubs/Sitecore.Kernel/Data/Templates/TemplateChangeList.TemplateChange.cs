// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateChangeList.TemplateChange: one field's change.
namespace Sitecore.Data.Templates
{
  public partial class TemplateChangeList
  {
    public class TemplateChange
    {
      public TemplateChange(TemplateChangeAction action, TemplateField sourceField, TemplateField targetField)
      {
        Action = action;
        SourceField = sourceField;
        TargetField = targetField;
      }

      public TemplateChangeAction Action { get; }

      public TemplateField SourceField { get; }

      public TemplateField TargetField { get; }
    }
  }
}
