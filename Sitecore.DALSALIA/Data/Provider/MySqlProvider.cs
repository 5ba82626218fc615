/*
 * Connects the migration tool to a MySQL database. The class attributes attach the schema,
 * security and finalize scripts to CMS or security databases, and the create and drop scripts with
 * the tag "system". The constructor keeps the database name as a script argument and derives a
 * second connection string without it, which scripts tagged "system" use; other scripts and
 * CreateConnection use the full string. Values pass through two lists of converters built in
 * GetDbAdapter, and deleting the database runs the drop scripts before raising the deleted event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Sitecore.DALSALIA.Data.Event;
using Sitecore.DALSALIA.Data.Provider.Adapter;
using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;
using Sitecore.DALSALIA.Data.Provider.Adapter.MySQL;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Data.Provider.Script;
using Sitecore.DALSALIA.Processes;

namespace Sitecore.DALSALIA.Data.Provider
{
    #region Attributes

    [InitDatabaseScript("MySQL/schema.sql", DatabaseType = DatabaseType.CMS)]
    [InitDatabaseScript("MySQL/security.sql", DatabaseType = DatabaseType.Security)]
    [FinalizeDatabaseScript("MySQL/finalize.sql", DatabaseType = DatabaseType.CMS)]
    [CreateDatabaseScript("MySQL/create.sql", "system")]
    [DropDatabaseScript("MySQL/drop.sql", "system")]
    #endregion

    public class MySqlProvider : DbProvider
    {
        #region Constructor

        public MySqlProvider(string connectionString) : this(connectionString, new Dictionary<string, string>())
        {
        }

        public MySqlProvider(string connectionString,
                             IDictionary<string, string> parameters)
            : base(connectionString)
        {
            // The database name is read first and then emptied in the builder, so
            // systemConnectionString keeps the server and credentials but names no database.
            var builder = new MySqlConnectionStringBuilder(connectionString);
            this.Parameters = parameters;
            this.database = builder.Database;
            builder.Database = string.Empty;
            this.systemConnectionString = builder.ToString();

            WildCard = new WildCard('`',
                                    '`',
                                    '@',
                                    ' ',
                                    '\'');
            Adapter = GetDbAdapter();
        }

        #endregion //Constructor

        public override DataSource DataSourceType { get { return DataSource.MYSQL; } }

        #region Connection

        /// <summary>
        /// The database named in the connection string, passed to scripts under DATABASE.
        /// </summary>
        private readonly string database;
        /// <summary>
        /// The connection string with an empty database, used only for scripts tagged system.
        /// </summary>
        private readonly string systemConnectionString;

        /// <summary>
        /// The one-argument constructor sets an empty dictionary here.
        /// </summary>
        public IDictionary<string, string> Parameters { get; private set; }

        public override IDbConnection CreateConnection()
        {
            // Returns an unopened connection on the full string, database included.
            return new MySqlConnection(this.ConnectionString);
        }

        #endregion //Connection

        #region Script

        public override ArgumentCollection GetArguments()
        {
            var arguments = new ArgumentCollection();
            arguments.AddArgument("DATABASE", this.database);
            return arguments;
        }

        protected override IDbConnection CreateConnectionForScript(IDatabaseScript databaseScript)
        {
            // The tag test ignores case, so "System" also selects the connection without a
            // database.
            if (databaseScript.Tags.Contains("system", StringComparer.InvariantCultureIgnoreCase))
            {
                return new MySqlConnection(this.systemConnectionString);
            }
            return this.CreateConnection();
        }

        #endregion //Script

        public override bool IsForeignKeyException(SystemException exception)
        {
            var exceptionMySql = exception as MySqlException;
            // MySQL error 1452 is the failed foreign key check on an insert or update of a child
            // row; any other exception type or number gives false.
            return exceptionMySql != null && exceptionMySql.Number == 1452;
        }

        internal override void DeleteDatabase()
        {
            // A failed run throws with the scripts' error output, so the deleted event, which
            // carries the standard output, follows only a successful run.
            ProcessResult result = ScriptManager.ExecuteDropScripts(this);
            if (result.Failed)
            {
                throw new Exception(result.StandardError);
            }

            OnDatabaseDeleted(this, new DatabaseDeletedArgs(ConnectionString, result.StandardOutput));
        }

        private DbAdapter GetDbAdapter()
        {
            var adaptersIn = new List<IAdapter>
                                 {
                                     new GuidToStringValueAdapter(),
                                     new BoolToIntValueAdapter(),
                                     new IllegalCharValueAdapter(),
                                 };

            var adaptersOut = new List<IAdapter>
                                  {
                                      new StringToGuidValueAdapter(),
                                      new IntToBoolValueAdapter(),
                                      new UInt32ToInt64ValueAdapter(),
                                  };

            // Columns named by table and column (publishqueue.index, workflowhistory.sequence and
            // eventqueue.stamp) are handed to the adapter to ignore, each with the flag true.
            var tablesToIgnore = new List<IgnoreColumn>
                                     {
                                         new IgnoreColumn("publishqueue",
                                                          "index",
                                                          true),
                                         new IgnoreColumn("workflowhistory",
                                                          "sequence",
                                                          true),
                                         new IgnoreColumn("eventqueue",
                                                          "stamp",
                                                          true)
                                     };

            return new DbAdapter(adaptersIn,
                                 adaptersOut,
                                 tablesToIgnore);
        }
    }
}
