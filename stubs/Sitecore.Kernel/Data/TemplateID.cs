// Stand-in for the CMS host's Sitecore.Data.TemplateID: the ID of a template.
namespace Sitecore.Data
{
  public class TemplateID
  {
    public TemplateID(ID id)
    {
      ID = id;
    }

    public ID ID { get; }
  }
}
