// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateField.Builder: builds a template field from its item.
using Sitecore.Globalization;

namespace Sitecore.Data.Templates
{
  public partial class TemplateField
  {
    public class Builder
    {
      internal Builder(string name, ID id, TemplateSection section)
      {
        Field = new TemplateField(name, id, section);
      }

      internal TemplateField Field { get; }

      public void SetType(string value) { Field.Type = value; }

      public void SetSortorder(int value) { Field.Sortorder = value; }

      public void SetSource(string value) { Field.Source = value; }

      public void SetStyle(string value) { Field.Style = value; }

      public void SetTitle(string value, Language language) { Field.texts["Title/" + language] = value; }

      public void SetToolTip(string value, Language language) { Field.texts["ToolTip/" + language] = value; }

      public void SetDescription(string value, Language language) { Field.texts["Description/" + language] = value; }

      public void SetHelpLink(string value) { Field.HelpLink = value; }

      public void SetShared(bool value) { Field.IsShared = value; }

      public void SetUnversioned(bool value) { Field.IsUnversioned = value; }

      public void SetIcon(string value) { Field.Icon = value; }

      public void SetDefaultValue(string value) { Field.DefaultValue = value; }

      public void SetResetBlank(bool value) { Field.ResetBlank = value; }
    }
  }
}
