namespace Sitecore.DALSALIA.Data
{
  using Sitecore.DALSALIA.Data.Provider.Attributes;

  /// <summary>
  /// Defines the all available connections of providers and
  /// serialization providers
  /// </summary>
  [DataSourceNamespace("Sitecore.DALSALIA.Data.Provider")]
  public enum DataSource
  {
    /// <summary>
    /// Sql Server database connection type
    /// </summary>
    SQLSERVER,

    /// <summary>
    /// Oracle database connection type
    /// </summary>
    ORACLE,

    /// <summary>
    /// Mysql database connection type
    /// </summary>
    MYSQL,

    /// <summary>
    /// SQLite database connection type
    /// </summary>
    SQLITE
  }
}
