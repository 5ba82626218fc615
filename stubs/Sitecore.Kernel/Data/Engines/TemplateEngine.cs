// Stand-in for the CMS host's Sitecore.Data.Engines.TemplateEngine: a database's templates, read from its data providers
// when first asked and again after Reset.
using Sitecore.Data.Templates;

namespace Sitecore.Data.Engines
{
  public class TemplateEngine
  {
    private readonly Database database;
    private TemplateCollection templates;

    internal TemplateEngine(Database database)
    {
      this.database = database;
    }

    public Template GetTemplate(ID templateID)
    {
      if (templates == null)
      {
        templates = database.DataManager.GetTemplates();
      }
      return templates[templateID];
    }

    public void Reset()
    {
      templates = null;
    }
  }
}
