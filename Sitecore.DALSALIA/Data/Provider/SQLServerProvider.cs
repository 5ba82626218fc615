/*
 * Supplies the SQL Server form of DbProvider: it builds connection strings, opens connections,
 * hands the catalog name to scripts as an argument, treats one SQL error number as a foreign-key
 * failure, and runs database scripts. The class attributes name the script files. Scripts tagged
 * "system" (create and drop) get a connection to the master catalog through
 * CreateConnectionForScript, while all others run against the target database. CreateDatabase lets
 * the base class do the creation and then waits until the new database accepts connections.
 * DeleteDatabase runs the drop scripts through ScriptManager and raises the deleted event with
 * their output.
 */
using System;
using System.Collections.Generic;
using Sitecore.DALSALIA.Data.Provider.Adapter;
using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;
using Sitecore.DALSALIA.Processes;
using System.Data;
using Sitecore.DALSALIA.Data.Event;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using System.Data.SqlClient;
using System.Linq;
using Sitecore.DALSALIA.Data.Provider.Script;
using Sitecore.DALSALIA.Regedit;

namespace Sitecore.DALSALIA.Data.Provider
{
    [FinalizeDatabaseScript("SQLServer/finalize.sql")]
    [DropDatabaseScript("SQLServer/drop.sql", "system")]
    [InitDatabaseScript("SQLServer/schema.sql", DatabaseType = DatabaseType.CMS)]
    [InitDatabaseScript("SQLServer/analytics.sql", DatabaseType = DatabaseType.OMS)]
    [CreateDatabaseScript("SQLServer/create.sql", "system")]
    [InitDatabaseScript("SQLServer/security.sql", DatabaseType = DatabaseType.Security)]
    public class SQLServerProvider : DbProvider
    {
        /// <summary>
        /// Target connection string, with pooling forced on and the timeout taken from
        /// DcRegistry.ConnectionTimeout; every connection this provider opens uses it, except those
        /// for system scripts.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// Same settings as connectionString but with Initial Catalog set to master, so create and
        /// drop scripts can run while the target database does not exist.
        /// </summary>
        private readonly string systemConnectionString;

        public SQLServerProvider(string connectionString) : base(connectionString)
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            connectionStringBuilder.Pooling = true;
            connectionStringBuilder.ConnectTimeout = DcRegistry.ConnectionTimeout;
            this.connectionString = connectionStringBuilder.ToString();
            // The catalog is changed only after connectionString has been captured, so the target
            // string keeps its own catalog.
            connectionStringBuilder.InitialCatalog = "master";
            this.systemConnectionString = connectionStringBuilder.ToString();
            this.WildCard = new WildCard(
                '[',
                ']',
                '@',
                ' ',
                '\'');
            // AdapterUtil removes columns that match these entries from records and column lists.
            // The entries are written in lower case because lookups lower-case the table and
            // column names before comparing.
            this.Adapter = new DbAdapter(
              new List<IAdapter>(),
               new List<IAdapter>(),
               new List<IgnoreColumn>()
               {
                   new IgnoreColumn("publishqueue", "index",true),
                   new IgnoreColumn("workflowhistory", "sequence",true),
                   new IgnoreColumn("eventqueue", "stamp",true)
               });
        }

        public override DataSource DataSourceType { get { return DataSource.SQLSERVER; } }

        public override IDbConnection CreateConnection()
        {
            return new SqlConnection(connectionString);
        }

        public override ArgumentCollection GetArguments()
        {
            // The stored string is parsed again, so the catalog comes from what the constructor
            // kept; for example, Initial Catalog=web gives DATABASE = web.
            var connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            var argumentCollection = new ArgumentCollection();
            // The named AddArgument also stores the value as positional argument "1", so scripts
            // can use either key.
            argumentCollection.AddArgument("DATABASE", connectionStringBuilder.InitialCatalog);
            return argumentCollection;
        }

        public override bool IsForeignKeyException(SystemException exception)
        {
            var exceptionMssql = exception as SqlException;
            // Only SqlException carries Number, so any other exception type, or null, gives false.
            return exceptionMssql != null && exceptionMssql.Number == 547;
        }

        internal override void CreateDatabase()
        {
            base.CreateDatabase();
            int attempts = 0;
            // Polls by opening and closing a connection. Failures 1 to 59 each sleep one second
            // before the next try, and the 60th rethrows the last SqlException, so the wait lasts
            // about a minute plus connect time.
            while (true)
            {
                try
                {
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        connection.Close();
                        // Breaking inside the using block still disposes the connection before the
                        // loop ends.
                        break;
                    }
                }
                catch (SqlException)
                {
                    //It's normal while the new database comes up; after a minute the error is the cause
                    if (++attempts == 60) throw;
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        internal override void DeleteDatabase()
        {
            // Drop scripts carry the "system" tag, so they run over the master connection rather
            // than through the database being removed.
            var result = ScriptManager.ExecuteDropScripts(this);
            if (result.Failed)
            {

                // A failed drop passes on only the scripts' error text, and the deleted event is
                // not raised.
                throw new Exception(result.StandardError);
            }

            OnDatabaseDeleted(this, new DatabaseDeletedArgs(ConnectionString, result.StandardOutput));
        }

        protected override IDbConnection CreateConnectionForScript(Attributes.IDatabaseScript databaseScript)
        {
            if (databaseScript.Tags.Contains("system"))
                return new SqlConnection(this.systemConnectionString);
            return new SqlConnection(this.connectionString);
        }
    }
}
