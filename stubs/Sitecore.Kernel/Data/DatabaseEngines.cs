// Stand-in for the CMS host's Sitecore.Data.DatabaseEngines: the engines of a database.
using Sitecore.Data.Engines;

namespace Sitecore.Data
{
  public class DatabaseEngines
  {
    internal DatabaseEngines(Database database)
    {
      TemplateEngine = new TemplateEngine(database);
      DataEngine = new DataEngine(database);
    }

    public DataEngine DataEngine { get; }

    public TemplateEngine TemplateEngine { get; }
  }
}
