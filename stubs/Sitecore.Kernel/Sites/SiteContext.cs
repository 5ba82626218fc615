// Stand-in for the CMS host's Sitecore.Sites.SiteContext: a site of the program's config (Factory.GetSite).
using System.Data.Common;
using Sitecore.Configuration;
using Sitecore.Data;

namespace Sitecore.Sites
{
  public class SiteContext
  {
    private readonly DbConnectionStringBuilder attributes;

    internal SiteContext(string name, DbConnectionStringBuilder attributes)
    {
      Name = name;
      this.attributes = attributes;
    }

    public string Name { get; }

    // The database named by its "database" attribute.
    public Database Database
    {
      get { return Factory.GetDatabase(GetAttribute("database")); }
    }

    // Its "rootPath" and "startItem" attributes joined: the path of the site's start item.
    public string ContentStartPath
    {
      get { return GetAttribute("rootPath").TrimEnd('/') + GetAttribute("startItem"); }
    }

    private string GetAttribute(string name)
    {
      object value;
      return attributes.TryGetValue(name, out value) ? (string)value : string.Empty;
    }

    public static SiteContext GetSite(string siteName)
    {
      return Factory.GetSite(siteName);
    }
  }
}
