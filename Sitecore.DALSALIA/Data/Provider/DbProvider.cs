/*
 * Detects which kinds of schema a database holds, runs multi-statement SQL scripts against it and
 * exposes its tables. The database type is found by opening a connection and probing for marker
 * tables, and it is cached once a known type is found. A script is split on separator lines, and
 * each piece has its {name} placeholders filled from GetArguments before it runs as a non-query on
 * one connection per script. Init creates or re-creates the database and must run before Tables,
 * GetTable or FinalizeDatabase unless the database already holds data. Creation, deletion and
 * finalization raise the matching events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Sitecore.DALSALIA.Data.Event;
using Sitecore.DALSALIA.Data.Provider.Adapter;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Data.Provider.Script;
using Sitecore.DALSALIA.Diagnostic;
using Sitecore.DALSALIA.Processes;
using Sitecore.DALSALIA.Schema;
using Sitecore.DALSALIA.Test.Data;

namespace Sitecore.DALSALIA.Data.Provider
{
    public abstract class DbProvider : IDbProvider
    {
        #region Constructor

        /// <summary>
        /// Set by Init on any path that does not throw; together with IsNotEmpty it gates table
        /// access and finalization.
        /// </summary>
        protected bool initialized;

        public DbProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        #region DatabaseType

        /// <summary>
        /// Cached type, where Unknown means not yet known; it is filled by Init or by a successful
        /// probe in DatabaseTypeInternal.
        /// </summary>
        private DatabaseType databaseType;
        public DatabaseType DatabaseType
        {
            get
            {
                if (databaseType != DatabaseType.Unknown)
                {
                    return databaseType;
                }

                // Existence is checked only while the cache is still Unknown; an unreachable or
                // unrecognised database fails an assert here instead of returning Unknown.
                Assert.IsTrue(this.IsExist, "The database does not exist: " + this.ConnectionString);
                var database = DatabaseTypeInternal;
                Assert.IsFalse(database == DatabaseType.Unknown, "Unknown database type");
                return database;
            }
        }

        /// <summary>
        /// Probes without asserting, so constructors can call it on a database that does not exist
        /// yet; every failure yields Unknown.
        /// </summary>
        protected DatabaseType DatabaseTypeInternal
        {
            get
            {
                if (databaseType != DatabaseType.Unknown)
                {
                    return databaseType;
                }

                var database = DatabaseType.Unknown;
                try
                {
                    using (var c = CreateConnection())
                    {
                        c.Open();
                        // Flags combine, so a database holding both Items and RolesInRoles reports
                        // Security | CMS.
                        if (c.ContainsTable("RolesInRoles"))
                        {
                            database |= DatabaseType.Security;
                        }

                        if (c.ContainsTable("Items"))
                        {
                            database |= DatabaseType.CMS;
                        }

                        if (c.ContainsTable("Visits"))
                        {
                            database |= DatabaseType.OMS;
                        }
                    }
                }
                catch
                {
                    // An error thrown after some flags were already set still discards them, so a
                    // partial probe is never reported.
                    database = DatabaseType.Unknown;
                }

                // Unknown is never cached, so a later call probes again, for example after the
                // database has been created.
                if (database != DatabaseType.Unknown)
                {
                    databaseType = database;
                }

                return database;
            }
        }

        #endregion //DatabaseType

        #endregion //Ctor

        #region Validate

        public virtual bool IsNotEmpty
        {
            get { return this.ExistsAndIsNotEmpty(false); }
        }

        public abstract DataSource DataSourceType { get; }

        /// <summary>
        /// Defaults to true; the public DatabaseType getter asserts it before probing.
        /// </summary>
        public virtual bool IsExist
        {
            get { return true; }
        }

        #endregion //IsNotEmpty

        #region Tables

        public IEnumerable<DbTable> Tables
        {
            get
            {
                Assert.IsTrue(this.IsNotEmpty || initialized, "The provider should be initialized");

                using (var c = CreateConnection())
                {
                    c.Open();

                    var tables = c.GetTables();
                    // Select is deferred, so GetDbTable runs only when the result is enumerated,
                    // and each enumeration builds new DbTable instances.
                    return tables.Select(table => GetDbTable(table.Name));
                }
            }
        }

        #endregion //Tables

        #region WildCard

        public WildCard WildCard { get; protected set; }

        #endregion

        #region Connection

        [Obsolete]
        public IDbConnection Connection { get; protected set; }

        #region ConnectionString

        public string ConnectionString { get; set; }

        public abstract IDbConnection CreateConnection();

        #endregion //ConnectionString

        #endregion //Connection

        #region ScriptManager

        /// <summary>
        /// A line ends a statement only if the whole line equals one of these, ignoring case; "GO "
        /// with a trailing space stays part of the statement.
        /// </summary>
        protected virtual IEnumerable<string> ScriptSeparators
        {
            get { return new string[] {"GO", "/", ";"}; }
        }

        #region ExecuteScript

        /// <summary>
        /// Every statement runs on one connection. A failing statement is rethrown wrapped with its
        /// preprocessed text. With NoExceptionOnFail set, any failure, including opening the
        /// connection, ends the method silently and skips the remaining statements.
        /// </summary>
        public virtual void ExecuteScript(string script,
                                          IDatabaseScript databaseScript)
        {
            using (var c = CreateConnectionForScript(databaseScript))
            {
                try
                {
                    c.Open();
                    foreach (var command in ParseMultiCommandScript(script))
                    {
                        var preprocessedCommand = PreprocessScript(command);
                        // Skips pieces that are blank after preprocessing, such as the empty
                        // string produced by two separator lines in a row.
                        if (preprocessedCommand.Trim().Length == 0)
                        {
                            continue;
                        }

                        try
                        {
                            ExecuteScriptStep(c, preprocessedCommand);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Error executing: " + preprocessedCommand,
                                                ex);
                        }
                    }
                }
                catch
                {
                    if ((databaseScript.Flags & ScriptFlags.NoExceptionOnFail) != 0)
                    {
                        return;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Hook that picks the connection for a whole script; the Oracle provider switches to the
        /// system account for some scripts.
        /// </summary>
        protected virtual IDbConnection CreateConnectionForScript(IDatabaseScript databaseScript)
        {
            return CreateConnection();
        }

        protected virtual void ExecuteScriptStep(IDbConnection connection,
                                                 string statement)
        {
            try
            {
                var cmd = connection.CreateCommand();
                cmd.CommandText = statement;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Rewraps with the same message and keeps the provider's exception as the inner
                // exception.
                throw new Exception(ex.Message,
                                    ex);
            }
        }

        #endregion //ExecuteScript

        /// <summary>
        /// On failure the script's standard error becomes the exception message and Created is not
        /// raised.
        /// </summary>
        internal virtual void CreateDatabase()
        {
            var result = ScriptManager.ExecuteCreateScripts(this);
            if (result.Failed)
            {
                throw new Exception(result.StandardError);
            }

            OnDatabaseCreated(this, new DatabaseCreatedArgs(this.ConnectionString, result.StandardOutput));
        }

        internal abstract void DeleteDatabase();

        /// <summary>
        /// Like creation, a failed finalize script throws its standard error and Finalized is not
        /// raised.
        /// </summary>
        internal virtual void FinalizeDatabase()
        {
            Assert.IsTrue(this.IsNotEmpty || initialized, "The provider should be initialized");

            var result = ScriptManager.ExecuteFinalizeScripts(this);
            if (result.Failed)
            {
                throw new Exception(result.StandardError);
            }

            OnDatabaseFinalized(this, new DatabaseFinalizedArgs(this.ConnectionString, result.StandardOutput));
        }

        #endregion //ScriptManager

        #region Events

        public event EventHandler<DatabaseCreatedArgs> Created;

        protected void OnDatabaseCreated(object sender,
                                         DatabaseCreatedArgs args)
        {
            if (Created != null)
            {
                Created(sender, args);
            }
        }

        public event EventHandler<DatabaseDeletedArgs> Deleted;

        protected void OnDatabaseDeleted(object sender,
                                         DatabaseDeletedArgs args)
        {
            if (Deleted != null)
            {
                Deleted(sender, args);
            }
        }

        public event EventHandler<DatabaseFinalizedArgs> Finalized;

        protected void OnDatabaseFinalized(object sender,
                                           DatabaseFinalizedArgs args)
        {
            if (Finalized != null)
            {
                Finalized(sender, args);
            }
        }

        /// <summary>
        /// Not raised here; GetDbTable forwards each table's Inserted event to it.
        /// </summary>
        public event EventHandler<RecordInsertedArgs> RecordInserted;

        #endregion //Events

        #region Importer

        #region Adapter

        public DbAdapter Adapter { get; protected set; }

        #region Script

        /// <summary>
        /// Splitting on both CR and LF with RemoveEmptyEntries drops blank lines. Each kept line is
        /// prefixed with CRLF. For example, "A\nGO\nB" yields "\r\nA" and then "\r\nB".
        /// </summary>
        protected virtual IEnumerable<string> ParseMultiCommandScript(string script)
        {
            var lines = script.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

            var currentStatement = new StringBuilder();
            foreach (var line in lines)
            {
                string currentLine = line;

                if (ScriptSeparators.Contains(currentLine, StringComparer.InvariantCultureIgnoreCase))
                {
                    string statement = currentStatement.ToString();
                    currentStatement = new StringBuilder();
                    yield return statement;
                }
                else
                {
                    currentStatement.Append("\r\n");
                    currentStatement.Append(currentLine);
                }
            }

            // Text after the last separator is still returned, so a script needs no closing
            // separator.
            if (currentStatement.Length > 0)
            {
                yield return currentStatement.ToString();
            }
        }

        /// <summary>
        /// The lazy group stops at the first closing brace, so "{USER}.{TBS}" gives the keys USER
        /// and TBS.
        /// </summary>
        private static readonly Regex _placeholderPattern = new Regex("{(.*?)}",
                                                                      RegexOptions.Multiline | RegexOptions.Compiled);

        protected virtual string PreprocessScript(string script)
        {
            var arguments=GetArguments();
            // Arguments are rebuilt on every call, which means once per statement of a script.
            return _placeholderPattern.Replace(script, match => arguments[match.Groups[1].Value]);
        }

        public abstract ArgumentCollection GetArguments();

        #endregion //Script

        #region Table

        #region Tables

        public DbTable GetTable(string name)
        {
            Assert.IsTrue(this.IsNotEmpty || initialized, "The provider should be initialized");

            // Reading Tables twice opens two connections and builds two sets of DbTable objects.
            // The method returns null when the comparer finds no match, and otherwise the first
            // table whose lowercased name equals the lowercased name.
            return this.Tables.Contains(new DbTable(name),
                                        new TableComparer<DbTable>())
                       ? this.Tables.First(s => s.Name.ToLower() == name.ToLower())
                       : null;
        }

        private DbTable GetDbTable(string name)
        {
            var dbTable = new DbTable(this, name);
            // Subscribes the delegate RecordInserted holds right now, so handlers added to
            // RecordInserted later do not reach tables that were already built.
            dbTable.Inserted += RecordInserted;
            return dbTable;
        }

        #endregion //Tables

        #endregion //Importer

        #endregion //Provider

        #endregion

        /// <summary>
        /// With overrideIfExist the database is deleted and re-created. Otherwise it is created
        /// only when empty, and an existing non-empty database is left alone so its type is probed
        /// later. The type is cached before the scripts run, so DatabaseType reads during creation
        /// return it instead of probing.
        /// </summary>
        public virtual void Init(bool overrideIfExist, DatabaseType overridenDatabaseType)
        {
            if (overrideIfExist)
            {
                this.databaseType = overridenDatabaseType;
                ReCreateDatabase();
            }
            else if (!this.IsNotEmpty)
            {
                this.databaseType = overridenDatabaseType;
                CreateDatabase();
            }

            initialized = true;
        }

        internal virtual void ReCreateDatabase()
        {
            this.DeleteDatabase();
            this.CreateDatabase();
        }

        /// <summary>
        /// Default for providers that cannot recognise foreign-key violations.
        /// </summary>
        public virtual bool IsForeignKeyException(SystemException exception)
        {
            return false;
        }

        public TestResult Test()
        {
            try
            {
                // Passing true lets ExistsAndIsNotEmpty throw, and any exception becomes a failed
                // TestResult.
                this.ExistsAndIsNotEmpty(true);
            }
            catch (Exception ex)
            {
                return new TestResult(ex);
            }

            return TestResult.SuccessfulTestResult;
        }
    }
}
