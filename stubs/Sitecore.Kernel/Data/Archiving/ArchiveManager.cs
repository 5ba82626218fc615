// Stand-in for the CMS host's Sitecore.Data.Archiving.ArchiveManager: a database's archives are those its config names,
// appSetting "archives.<database>" = "archive|recyclebin".
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Sitecore.Data.Archiving
{
  public static class ArchiveManager
  {
    public static IEnumerable<Archive> GetArchives(Database database)
    {
      string names = ConfigurationManager.AppSettings["archives." + database.Name] ?? string.Empty;
      return names.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries).Select(name => new Archive(name, database)).ToList();
    }

    public static Archive GetArchive(string name, Database database)
    {
      return GetArchives(database).FirstOrDefault(archive => archive.Name == name);
    }
  }
}
