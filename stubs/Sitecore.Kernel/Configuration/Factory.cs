// Stand-in for the CMS host's Sitecore.Configuration.Factory: databases and sites as the program's .config names them.
// A database is a connection string of that name whose providerName is the type of its data provider (for example
// "Sitecore.Data.SQLite.SQLiteDataProvider, Sitecore.Kernel"), created with the connection string (%NAME% there is the
// environment variable NAME). A site is an
// appSetting "site.<name>" holding its attributes: "database=master; rootPath=/sitecore/content/Intranet; startItem=/Home".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Sites;
using System.Linq;
using Sitecore.Security.Domains;
using Sitecore.SecurityModel;

namespace Sitecore.Configuration
{
  public static class Factory
  {
    private static readonly Dictionary<string, Database> databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

    // The database of that name, null where the config names none.
    public static Database GetDatabase(string name)
    {
      lock (databases)
      {
        Database database;
        if (!databases.TryGetValue(name, out database))
        {
          ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
          if (settings == null)
          {
            return null;
          }
          DataProvider provider = (DataProvider)Activator.CreateInstance(Type.GetType(settings.ProviderName, true), Environment.ExpandEnvironmentVariables(settings.ConnectionString));
          databases[name] = database = new Database(name, new[] { provider });
        }
        return database;
      }
    }

    // The site of that name, null where the config names none.
    public static SiteContext GetSite(string siteName)
    {
      string attributes = ConfigurationManager.AppSettings["site." + siteName];
      return attributes == null ? null : new SiteContext(siteName, new DbConnectionStringBuilder { ConnectionString = attributes });
    }

    public static Database GetDatabase(string name, bool assert)
    {
      Database database = GetDatabase(name);
      if (database == null && assert)
      {
        throw new InvalidOperationException("Could not find database: " + name);
      }
      return database;
    }

    // The names of the config's connection strings whose providerName is a data provider type, in the config's order.
    public static string[] GetDatabaseNames()
    {
      return ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>()
        .Where(s => !string.IsNullOrEmpty(s.ProviderName) && typeof(DataProvider).IsAssignableFrom(Type.GetType(s.ProviderName, false) ?? typeof(object)))
        .Select(s => s.Name).ToArray();
    }

    public static List<Database> GetDatabases()
    {
      return GetDatabaseNames().Select(name => GetDatabase(name)).ToList();
    }

    // The domains of the stored accounts.
    public static string[] GetDomainNames()
    {
      return DomainManager.GetDomainNames().ToArray();
    }

    public static Domain GetDomain(string name)
    {
      return GetDomainNames().Contains(name, StringComparer.OrdinalIgnoreCase) ? new Domain(name) : null;
    }
  }
}
