// Stand-in for the CMS host's Sitecore.Data.Templates.TemplateSection.Builder: builds a template section from its item.
namespace Sitecore.Data.Templates
{
  public partial class TemplateSection
  {
    public class Builder
    {
      internal Builder(string name, ID id)
      {
        Section = new TemplateSection(name, id);
      }

      internal TemplateSection Section { get; }

      public TemplateField.Builder AddField(string name, ID id)
      {
        TemplateField.Builder builder = new TemplateField.Builder(name, id, Section);
        Section.fields.Add(builder.Field);
        return builder;
      }

      public void SetControl(string value) { Section.Control = value; }

      public void SetHideFields(bool value) { Section.HideFields = value; }

      public void SetHiddenByDefault(bool value) { Section.HiddenByDefault = value; }

      public void SetIcon(string value) { Section.Icon = value; }

      public void SetSortorder(int value) { Section.Sortorder = value; }
    }
  }
}
