namespace Sitecore.DALSALIA.Data.Provider
{
  #region Namespace Include

  using System;
  using System.Collections.Generic;
  using System.Data;

  using Sitecore.DALSALIA.Data.Event;
  using Sitecore.DALSALIA.Data.Provider.Adapter;
  using Sitecore.DALSALIA.Data.Provider.Attributes;
  using Sitecore.DALSALIA.Processes;
  using Sitecore.DALSALIA.Test.Data;

  #endregion

  /// <summary>
  /// Base logic for all providers
  /// </summary>
  /// <remarks>
  /// Inherit from this interface to become our distinct provider
  /// </remarks>
  public interface IDbProvider
  {
    DbAdapter Adapter { get; }

    /// <summary>
    /// Occurs when database was created.
    /// </summary>
    event EventHandler<DatabaseCreatedArgs> Created;

    event EventHandler<DatabaseDeletedArgs> Deleted;

    /// <summary>
    /// Occurs when database was Finalized.
    /// </summary>
    event EventHandler<DatabaseFinalizedArgs> Finalized;


    /// <summary>
    /// Occurs a record was inserted to the table.
    /// </summary>
    event EventHandler<RecordInsertedArgs> RecordInserted;

    /// <summary>
    /// Gets the data source type
    /// </summary>
    DataSource DataSourceType { get; }

    /// <summary>
    /// Gets the database type
    /// </summary>
    DatabaseType DatabaseType { get; }

    /// <summary>
    /// Gets a value indicating whether the database is not empty.
    /// </summary>
    bool IsNotEmpty { get; }

    /// <summary>
    /// Gets the provider tables
    /// </summary>
    IEnumerable<DbTable> Tables { get; }

    /// <summary>
    /// Provider specific wildcard
    /// </summary>
    WildCard WildCard { get; }

    /// <summary>
    /// Creates a database connection
    /// </summary>
    /// <returns>The database connection to use for operations</returns>
    IDbConnection CreateConnection();

    /// <summary>
    /// Executes a database script
    /// </summary>
    /// <param name="script">The script to execute</param>
    /// <param name="databaseScript">The database script</param>
    void ExecuteScript(string script, IDatabaseScript databaseScript);

    /// <summary>
    /// Gets the arguments of this data provider.
    /// </summary>
    /// <returns></returns>
    ArgumentCollection GetArguments();

    /// <summary>
    /// Gets a DbTable by name
    /// </summary>
    /// <param name="name">The name of the table to search for</param>
    /// <returns>
    /// The DbTable information
    /// </returns>
    DbTable GetTable(string name);

    /// <summary>
    /// Initialize a database provider as target according to its data source structure.
    /// </summary>
    /// <param name="overrideIfExist">
    /// If true the provider will override the existing database. Otherwise, the database will not changed.
    /// </param>
    /// <param name="overridenDatabaseType">Type of the database replaced.</param>
    void Init(bool overrideIfExist, DatabaseType overridenDatabaseType);

    /// <summary>
    /// Returns true if provided exception is caused by lack of record in relational table
    /// </summary>
    /// <param name="exception">The foreign key exception.</param>
    /// <returns>When exception is foreign key caused, returns true; false otherwise.</returns>
    bool IsForeignKeyException(SystemException exception);

    /// <summary>
    /// Validates the database provider.
    /// </summary>
    /// <returns>The test result.</returns>
    TestResult Test();
  }
}
