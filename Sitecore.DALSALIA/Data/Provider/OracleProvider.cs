/*
 * Oracle provider. It connects with pooling disabled and derives a second connection string for
 * the "system" account, which runs scripts tagged "system". The wildcard style and the value
 * adapters depend on whether the schema is an analytics (OMS) one. Statements get &N parameters
 * replaced, have "--" comments removed and are flattened to one line; "exit" lines are skipped,
 * and an ORA-24344 server message makes the step fail. Finalization kills the sessions that the
 * finalize scripts left open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Sitecore.Data.Provider.Oracle;
using Sitecore.DALSALIA.Data.Event;
using Sitecore.DALSALIA.Data.Oracle;
using Sitecore.DALSALIA.Data.Provider.Adapter;
using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;
using Sitecore.DALSALIA.Data.Provider.Adapter.MySQL;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Data.Provider.Adapter.Oracle;
using Sitecore.DALSALIA.Data.Provider.Adapter.Oracle.Analytics;
using Sitecore.DALSALIA.Data.Provider.Oracle;
using Sitecore.DALSALIA.Data.Provider.Script;
using Sitecore.DALSALIA.Processes;

namespace Sitecore.DALSALIA.Data.Provider
{
    #region Attributes

    // The create and drop scripts carry the "system" tag, so CreateConnectionForScript runs them
    // under the system account.
    [InitDatabaseScript("Oracle/schema.sql", DatabaseType = DatabaseType.CMS)]
    [InitDatabaseScript("Oracle/security.sql", DatabaseType = DatabaseType.Security)]
    [InitDatabaseScript("Oracle/analytics.sql", DatabaseType = DatabaseType.OMS)]
    [FinalizeDatabaseScript("Oracle/finalize.sql", DatabaseType = DatabaseType.Security)]
    [CreateDatabaseScript("Oracle/createuser.sql", "system")]
    [CreateDatabaseScript("Oracle/createrole.sql", "system")]
    [DropDatabaseScript("Oracle/drop.sql", "system")]
    #endregion

    public class OracleProvider : DbProvider
    {
        #region Constructor
        /// <summary>
        /// With no parameters the system password is empty and no TBS argument is offered to
        /// scripts.
        /// </summary>
        public OracleProvider(string connection) : this(connection,new Dictionary<string, string>())
        {
        }

        public OracleProvider(string connectionString,
                              IDictionary<string, string> parameters)
            : base(connectionString)
        {
            this.manager = new OracleApiManager(parameters);
            var builder = new ConnectionStringBuilder(connectionString);
            // With pooling off, disposing a connection ends its server session instead of keeping
            // it for reuse.
            builder.Pooling = false;

            this.Parameters = parameters;
            
            // The field keeps the non-pooled string, while the base ConnectionString keeps the
            // caller's original, which GetArguments and the events use.
            this.connectionString = builder.ToString();
            // The user ID names the Oracle user whose sessions FinalizeDatabase tracks.
            this.database = builder.UserID;
            // The system string reuses the same data source but switches to the system user, with
            // the password from the systempassword parameter or empty.
            builder.UserID = "system";
            builder.Password = string.Empty;
            if (this.Parameters.ContainsKey(SYSTEMPASSWORD))
            {
                builder.Password = this.Parameters[SYSTEMPASSWORD];
            }

            this.systemConnectionString = builder.ToString();

			// This opens a connection during construction. On a database that does not exist yet
			// the probe returns Unknown, so the plain wildcard is chosen, and Init does not
			// revisit this choice.
			if ((this.DatabaseTypeInternal & DatabaseType.OMS) != 0)
            {
                WildCard = new OracleAnalyticsWildCard {CodeParameter = true};
            }
            else
            {
                WildCard = new WildCard('"',
                                        '"',
                                        ':',
                                        ' ',
                                        '\'') {CodeParameter = true};
            }

				Adapter = GetDbAdapter();
        }

        #endregion //Constructor

        #region Constants

        /// <summary>
        /// Keys looked up in the parameters dictionary.
        /// </summary>
        public const string SYSTEMPASSWORD = "systempassword";
        public const string TABLESPACE = "tablespace";
        public const string ORAVERSION = "oraversion";
        #endregion

        public override DataSource DataSourceType {get { return DataSource.ORACLE; }}

        #region Connection

        #region ConnectionString

        private readonly string connectionString;
        private readonly string database;
        private readonly string systemConnectionString;
        private OracleApiManager manager;

        public IDictionary<string, string> Parameters { get; private set; }

        #endregion //ConnectionString

        public override IDbConnection CreateConnection()
        {
            return new OracleConnection(this.connectionString, manager);
        }

        #endregion //Connection

        #region Script

        /// <summary>
        /// USER and PASSWORD come from the caller's original connection string, and TBS is added
        /// only when a tablespace parameter was given.
        /// </summary>
        public override ArgumentCollection GetArguments()
        {
            ConnectionStringBuilder builder = new ConnectionStringBuilder(ConnectionString);
            var arguments = new ArgumentCollection();
            arguments.AddArgument("USER", builder.UserID);
            if (Parameters.ContainsKey(TABLESPACE))
                arguments.AddArgument("TBS", Parameters[TABLESPACE]);
            arguments.AddArgument("PASSWORD", builder.Password);
            return arguments;
        }

        protected override System.Data.IDbConnection CreateConnectionForScript(IDatabaseScript databaseScript)
        {
            // The tag check ignores case.
            if(databaseScript.Tags.Contains("system",StringComparer.InvariantCultureIgnoreCase))
            {
                return manager.CreateConnection(systemConnectionString);
            }
            return this.CreateConnection();
        }

        protected override void ExecuteScriptStep(System.Data.IDbConnection connection, string statement)
        {
            // Statements starting with "exit" are skipped.
            if(!statement.Trim().StartsWith("exit",StringComparison.InvariantCultureIgnoreCase))
            {
                base.ExecuteScriptStep(connection, statement);
                var serverMessage=connection as IServerMessage;
                if(serverMessage != null)
                {
                    // ORA-24344 (success with compilation error) arrives as a server message
                    // instead of an exception, so it is raised here. Other messages are cleared so
                    // they do not carry over to the next statement.
                    if (serverMessage.HasMessage && serverMessage.Message.IndexOf("ORA-24344") >= 0)
                    {
                        throw new Exception(serverMessage.Message);
                    }
                    serverMessage.ResetMessage();
                }
            }

        }

        protected override string PreprocessScript(string script)
        {
            ArgumentCollection arguments = this.GetArguments();
            // {name} placeholders go first, then &N: "&1." with argument 1 set to APP becomes
            // "APP", because the optional dot is consumed.
            string preprocessedScript = _paramPattern.Replace(base.PreprocessScript(script), match => arguments[match.Groups[1].Value]);
            // Comments must go before line breaks are flattened; otherwise "--" would erase the
            // rest of the whole statement.
            preprocessedScript = Regex.Replace(preprocessedScript, "--.*$", string.Empty, RegexOptions.Multiline | RegexOptions.Compiled);
            preprocessedScript = preprocessedScript.Replace("\n", " ").Replace("\r", " ");
            return preprocessedScript;
        }
        #endregion //Script

        public override void Init(bool overrideIfExist, DatabaseType overridenDatabaseType)
        {
            base.Init(overrideIfExist,
                      overridenDatabaseType);
            // Rebuilt because Init may have cached a type different from the one probed in the
            // constructor, which changes the Guid adapters.
            Adapter = GetDbAdapter();
        }

        /// <summary>
        /// Matches &amp;1 or &amp;1., capturing the digits as the argument key.
        /// </summary>
        private static readonly Regex _paramPattern = new Regex("&([0-9]+)[.]?");

        public override bool IsForeignKeyException(SystemException exception)
        {
            // 2291 is ORA-02291, a missing parent key in a foreign-key constraint.
            return OracleApiManager.IsOracleException(exception,
                                                      2291);
        }

        internal override void DeleteDatabase()
        {
            ProcessResult result = ScriptManager.ExecuteDropScripts(this);
            if (result.Failed)
            {
                // ORA-01918 means the user is already gone, so deletion counts as done but Deleted
                // is not raised; ORA-01940 means the user still has a connected session.
                if (result.StandardError.Contains("ORA-01918")) return; // user does not exists
                if (result.StandardError.Contains("ORA-01940")) throw new DbException("Could not delete the database because of it is locked by another process");
                throw new Exception(result.StandardError);
            }

            OnDatabaseDeleted(this, new DatabaseDeletedArgs(ConnectionString, result.StandardOutput));
        }


        internal override void FinalizeDatabase()
        {
            using (var conn = manager.CreateConnection(systemConnectionString))
            {
                // Sessions of the user are listed before and after the finalize scripts, and only
                // the ones that appeared in between are killed.
                var sessionsBefore = conn.GetSessions(database);
                base.FinalizeDatabase();
                var sessionsAfter = conn.GetSessions(database);
                var newSessions = sessionsAfter.Where(s => !sessionsBefore.Contains(s, new OracleUserSessionComparer()));
                conn.Kill(newSessions);
             
            }
        }

        
        private DbAdapter GetDbAdapter()
        {
            // The analytics flag picks which Guid-to-string adapter is used.
            var adaptersIn = new List<IAdapter>
                                 {
									 (DatabaseTypeInternal & DatabaseType.OMS) != 0 ?
										 (IAdapter)new Sitecore.DALSALIA.Data.Provider.Adapter.Oracle.Analytics.GuidToStringValueAdapter():
                                         new Sitecore.DALSALIA.Data.Provider.Adapter.Oracle.GuidToStringValueAdapter(),
                                     new BoolToIntValueAdapter(),
                                     new InColumnNameAdapter(),
                                     new EmptyApplicationNameAdapter(),
                                 };


            // Mirrors the inbound list, with the analytics flag picking the string-to-Guid
            // adapter.
            var adaptersOut = new List<IAdapter>
                                  {
                                      new OutColumnNameAdapter(),
                                  	(DatabaseTypeInternal & DatabaseType.OMS) != 0 ? 
										(IAdapter)new Sitecore.DALSALIA.Data.Provider.Adapter.Oracle.Analytics.StringToGuidValueAdapter(): 
										new Sitecore.DALSALIA.Data.Provider.Adapter.Oracle.StringToGuidValueAdapter(),
                                      new IntToBoolValueAdapter(),
                                      new NotNullStringValueAdapter(), // Oracle does not have empty string, only NULL values
                                      new NullApplicationNameAdapter(), // Application name should not be NULL
                                  };

            // Columns in these three tables are handed to DbAdapter as ignore entries.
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
