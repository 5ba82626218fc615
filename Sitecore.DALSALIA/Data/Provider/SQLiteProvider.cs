/*
 * Runs a database provider backed by SQLite, where each database is the single file named by the
 * Data Source of the connection string. Creating the database makes that file before the base
 * class setup runs, deleting it removes the file and then raises the deleted event, and existence
 * is a plain file check. The class attributes attach a SQL script to each of the security and CMS
 * database types.
 */
namespace Sitecore.DALSALIA.Data.Provider
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using Sitecore.DALSALIA.Data.Provider.Adapter;
    using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;
    using Sitecore.DALSALIA.Data.Provider.Attributes;
    using Sitecore.DALSALIA.Processes;

    [InitDatabaseScript("SQLite/security.sql", DatabaseType = DatabaseType.Security)]
    [InitDatabaseScript("SQLite/schema.sql", DatabaseType = DatabaseType.CMS)]
    public class SQLiteProvider : DbProvider
    {
        public SQLiteProvider(string connectionString)
            : base(connectionString)
        {
            this.WildCard = new WildCard('[', ']', '@', ' ', '\'');
            // The adapter starts with empty adapter and ignored-column lists.
            this.Adapter = new DbAdapter(new List<IAdapter>(), new List<IAdapter>(), new List<IgnoreColumn>());
        }
                
        #region Database modification

        public override bool IsForeignKeyException(SystemException exception)
        {
            var exc = exception as SQLiteException;
            // SQLite reports unique, not-null and foreign-key violations under one Constraint
            // code, so any constraint failure returns true here.
            return exc != null && exc.ResultCode == SQLiteErrorCode.Constraint;
        }

        public override IDbConnection CreateConnection()
        {
            return new SQLiteConnection(this.ConnectionString);
        }

        public override ArgumentCollection GetArguments()
        {
            return new ArgumentCollection();
        }

        internal override void DeleteDatabase()
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder(this.ConnectionString);
            // When the file is missing, nothing is deleted and no event is raised.
            if (System.IO.File.Exists(builder.DataSource))
            {
                try
                {
                    System.IO.File.Delete(builder.DataSource);
                    // The event follows a successful delete only; any exception from the delete is
                    // swallowed, so the caller sees neither an event nor an error.
                    this.OnDatabaseDeleted(this, new Data.Event.DatabaseDeletedArgs(this.ConnectionString, string.Empty));
                }
                catch (Exception)
                {
                }
            }
        }

        internal override void CreateDatabase()
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder(this.ConnectionString);
            // Closing the stream returned by File.Create releases the file handle before the base
            // setup runs; an existing file is truncated to empty.
            System.IO.File.Create(builder.DataSource).Close();
            base.CreateDatabase();
        }

        #endregion
        #region properties

        public override DataSource DataSourceType
        {
            get { return DataSource.SQLITE; }
        }

        public override bool IsExist
        {
            get
            {
                SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder(this.ConnectionString);
                // Any file at the path counts, even an empty one.
                return System.IO.File.Exists(builder.DataSource);
            }
        }

        #endregion
    }
}
