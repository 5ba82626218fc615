/*
 * Copies databases from SQL Server database files into MySQL. For each name in Scripts.DBNames,
 * MoveData reads every listed table into batched multi-row INSERT statements held in memory. It
 * runs them on the destination, optionally saves them to disk, and then runs the procedure script
 * for that database. Triggers are created once all databases are done. CreateDestinationDBSchema
 * must be called first to create the destination schema. SourceServer and DestinationServer must
 * be assigned beforehand, or their getters throw. The leftover row buffer, script counter and
 * procedure-script cursor are fields shared across calls, so one instance should run one migration
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using MySql.Data.MySqlClient;
using System.Windows.Forms;
using System.IO;

namespace MySqlTransferCore
{
    /// <summary>
    /// Plain holder for one server's connection settings. Prefix is prepended to each destination
    /// database name. On the source side, Prefix and Postfix are placed around the database name to
    /// form the attached file name.
    /// </summary>
    public class MigrationSeverInfo 
    { 
        private string serverName;

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        private string  password;

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string prefix;

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        private string postfix;

        public string Postfix
        {
            get { return postfix; }
            set { postfix = value; }
        }

        private string userName;

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        public MigrationSeverInfo(string serverName, string userName, string password, string prefix, string postfix)
        {
            this.serverName = serverName;
            this.userName = userName;
            this.password = password;
            this.prefix = prefix;
            this.postfix = postfix;
        }      
    }
	
	public class Migrator
	{
        private MigrationSeverInfo sourceServer;

        public MigrationSeverInfo SourceServer
        {
            // Throws on read while unassigned, so every public operation fails at once unless the
            // source is set.
            get { if (sourceServer == null) { throw new Exception("SourceServer wasn't assigned"); } return sourceServer; }
            set { sourceServer = value; }
        }

        private MigrationSeverInfo destinationServer;

        public MigrationSeverInfo DestinationServer
        {
            get { if (destinationServer == null) { throw new Exception("DestinationServer wasn't assigned"); } return destinationServer; }
            set { destinationServer = value; }
        }

        /// <summary>
        /// Set by any operation that catches and reports an error. It is never cleared, so it
        /// covers the whole life of the instance.
        /// </summary>
        private bool hasErrors;

        public bool HasErrors { get { return hasErrors; } }


        /// <summary>
        /// Returns the next piece of Scripts.ProceduresCreateScript, cutting it alternately at the
        /// next "DROP" and the next "CREATE". It starts at startIndex and searches for "DROP" while
        /// isCreate is true, then for "CREATE". For a script "CREATE A; DROP B; CREATE C",
        /// successive calls return "create a; ", "drop b; " and "create c", then an empty string.
        /// Each piece is passed through string.Format with the destination prefix as {0} and dbName
        /// as {1}, then lowercased. Literal braces in the script therefore break the formatting.
        /// </summary>
        private string GetNextCommand(string dbName)
        {
            string cmdName = isCreate ? "DROP" : "CREATE";
            int pos = Scripts.ProceduresCreateScript.IndexOf(cmdName, startIndex);
            string cmdScript = "";
            if (pos != -1)
            {
                cmdScript = Scripts.ProceduresCreateScript.Substring(startIndex, pos - startIndex);
                cmdScript = string.Format(cmdScript, DestinationServer.Prefix, dbName).ToLower();
            }
            else
            {
                cmdScript = Scripts.ProceduresCreateScript.Substring(startIndex, Scripts.ProceduresCreateScript.Length - startIndex);
                cmdScript = string.Format(cmdScript, DestinationServer.Prefix, dbName).ToLower();
                pos = Scripts.ProceduresCreateScript.Length;
            }
            // After the tail has been returned, pos equals the script length, so the next call
            // takes an empty substring and ends up here. The cursor is then reset so the next
            // database starts again at the beginning of the script.
            if (cmdScript == "")
            {
                isCreate = true;
                startIndex = 0;
                return "";
            }
            else
            {
                isCreate = !isCreate;
                startIndex = pos;
                return cmdScript;
            }
        }

        /// <summary>
        /// Opens a server-level connection with no database selected, because the script creates
        /// the databases. It runs Scripts.DBSchemaScripts once per database name, with the prefix
        /// as {0} and the name as {1}. The first failure shows a message box, sets hasErrors and
        /// skips the remaining databases.
        /// </summary>
        public bool CreateDestinationDBSchema()
        {
            string connectionString = string.Format("server = {0}; uid = {1}; password = {2}", DestinationServer.ServerName, DestinationServer.UserName, DestinationServer.Password);
            using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
            {
                sqlConnection.Open();
                MySqlCommand sqlCommad = null;
                try
                {
                    foreach (string dbName in Scripts.DBNames)
                    {
                        sqlCommad = new MySqlCommand(string.Format(Scripts.DBSchemaScripts, DestinationServer.Prefix, dbName), sqlConnection);
                        sqlCommad.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error. " + ex.Message, "MySqlDataTransferTool");
                    hasErrors = true;
                }
                finally
                {
                    sqlConnection.Close();
                }
                // Returns true even after a failure, so callers must check HasErrors.
                return true;
            }
        }
        /// <summary>
        /// Switches the one connection to each prefixed database in turn and adds triggers for
        /// every listed table. An exception stops all remaining databases, shows a message and sets
        /// hasErrors.
        /// </summary>
        public void CreateTriggers()
        {
            string connectionString = string.Format("server = {0}; uid = {1}; password = {2}", DestinationServer.ServerName, DestinationServer.UserName, DestinationServer.Password);
            using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
            {
                sqlConnection.Open();
                try
                {
                    foreach (string dbName in Scripts.DBNames)
                    {
                        sqlConnection.ChangeDatabase(DestinationServer.Prefix + dbName);
                        foreach (TableInfo info in Scripts.TablesNames)
                        {
                            CreateTableTrigger(info, sqlConnection, DestinationServer.Prefix + dbName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error. " + ex.Message, "MySqlDataTransferTool");
                    hasErrors = true;
                }
                finally
                {
                    sqlConnection.Close();
                }
            }

        }
        /// <summary>
        /// Builds the INSERT header from the reader's column names, for example insert into
        /// `pre_db`.`tbl` (`a`, `b`) followed by a line break. Column 0 is written before the loop
        /// so that commas go only between names, which means the reader must have at least one
        /// column.
        /// </summary>
        private string GetFieldsInsertScript(SqlDataReader reader, string tableName, string dbName)
        {
            StringBuilder script = new StringBuilder("");
            script.Append(string.Format("insert into `{0}{1}`.`{2}` (", DestinationServer.Prefix, dbName, tableName));
            script.Append("`" + reader.GetName(0) + "`");
            for (int i = 1; i < reader.FieldCount; i++)
            {
                script.Append(", ");
                script.Append("`" + reader.GetName(i) + "`");
            }
            script.Append(")\r\n");
            return script.ToString();
        }
        /// <summary>
        /// Holds one formatted row that did not fit into the previous batch. GetValuesInsertScript
        /// puts it at the front of the next batch, so no row is lost between batches.
        /// </summary>
        private StringBuilder record = new StringBuilder("");
        /// <summary>
        /// Numbers saved script files within one database. It starts again at 1 when InsertData
        /// sees a different database name.
        /// </summary>
        private int dbScriptCount = 1;
        private string prevDbName = "";

        /// <summary>
        /// Writes DBNull as unquoted NULL and any other value inside single quotes, using its
        /// ToString text.
        /// </summary>
        private void AppendValue(StringBuilder sb, object val)
        {
            sb.Append(val is DBNull ? "NULL" : "'" + val + "'");
        }

        /// <summary>
        /// Adds rows from the reader to sb as a VALUES list until the reader is exhausted or the
        /// batch would exceed 500000 characters. It returns true when the reader is exhausted and
        /// false when it stopped early with a row left in record. A true result with an empty sb
        /// means there were no more rows.
        /// </summary>
        private bool GetValuesInsertScript(SqlDataReader reader, StringBuilder sb)
        {
            bool rowsWereReaded = true;

            DataTable allcolumns = reader.GetSchemaTable();
            int j = 0;
            // Moves the row left over from the last call into this batch before any new row is
            // read.
            sb.Append(record);
            record.Remove(0, record.Length);
			while (reader.Read())
			{
				record.Append(" (");
                // Column 0 is always turned into a string and escaped (backslash first, then the
                // quote), so it is always written in quotes.
                AppendValue(record, reader.GetValue(0).ToString().Replace("\\", "\\\\").Replace("'", "\\'"));

                for (int i = 1; i < reader.FieldCount; i++)
                {
                    record.Append(", ");
                    object valToAppend = reader.GetValue(i);
                    // Column 12 of the schema row for this column is compared with
                    // typeof(DateTime). Matching values are written as year-month-day
                    // hour:minute:second with no zero padding, for example 9 rather than 09.
                    if (allcolumns.Rows[i][12] == typeof(DateTime) && !reader.IsDBNull(i))
                    {
                        DateTime dt = reader.GetDateTime(i);
                        valToAppend = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                    }
                    else if (valToAppend is bool)
                    {
                        // Booleans become 1 or 0, which AppendValue then quotes as '1' or '0'.
                        valToAppend = (bool)valToAppend ? 1 : 0;
                    }
                    else if (!(valToAppend is DBNull))
                    {
                        valToAppend = valToAppend.ToString().Replace("\\", "\\\\");
                        valToAppend = valToAppend.ToString().Replace("'", "\\'");
                    }
                    AppendValue(record, valToAppend);
				}
				record.Append("),\r\n");
                // The sb.Length > 0 test lets the first row of a batch in even if it is longer
                // than the limit by itself, so each batch makes progress. A row that would push a
                // non-empty batch past 500000 characters stays in record for the next call.
                if (sb.Length > 0 && record.Length + sb.Length > 500000)
                {
                    rowsWereReaded = false;
                    break;
                }
                else 
                { 
                    sb.Append(record);
                    record.Remove(0, record.Length);
                    j ++; 
                }
			}
            if (sb.Length == 0)
			{
				return true;
			}
            sb.Insert(0, " values ");
            // Removes the trailing ",\r\n" (three characters) left by the last row before the
            // statement is closed with a semicolon.
            sb.Remove(sb.Length - 3, 3);
            sb.Append(";");

            // True here means the reader ran out of rows. False means the size limit cut the batch
            // and more rows may remain.
            return rowsWereReaded;
		}
        /// <summary>
        /// Reads every row of one source table and returns a list of complete INSERT statements
        /// that share the same column header. Each statement is limited to roughly 500000
        /// characters of values.
        /// </summary>
        private ArrayList GetTableInsertScript(string tableName, SqlConnection sqlConnection, string dbName)
		{
            // The history table is left out for the RECYCLEBIN and SECURITY databases, compared
            // without regard to case.
            if (tableName == "history")
            {
                if (dbName.ToUpper() == "RECYCLEBIN" || dbName.ToUpper() == "SECURITY")
                {
                    return new ArrayList();
                }
            }
            ArrayList retVal = new ArrayList();
            SqlCommand sqlCommad = new SqlCommand("select * from " + tableName, sqlConnection);

            using (SqlDataReader reader = sqlCommad.ExecuteReader())
            {
                try
                {
                    string insertText = GetFieldsInsertScript(reader, tableName, dbName);
                    StringBuilder vals = new StringBuilder("");
                    // A false result means a full batch was cut, so it is stored and a new builder
                    // is started. A true result stores whatever is left, if anything, and ends the
                    // loop.
                    while (true)
                    {

                        if (!GetValuesInsertScript(reader, vals))
                        {
                            if (vals.Length != 0)
                            {
                                retVal.Add(insertText + vals.ToString() + "\r\n");
                            }
                        }
                        else
                        {
                            if (vals.Length != 0)
                            {
                                retVal.Add(insertText + vals.ToString() + "\r\n");
                            }
                            break;
                        }
                        vals = new StringBuilder("");
                    }
                }
                finally
                {
                    reader.Close();
                }
            }

            return retVal;
		}
        /// <summary>
        /// Attaches the source database file and collects INSERT statements for every table in
        /// Scripts.TablesNames, in list order. The whole database's statements are kept in memory
        /// before anything is inserted.
        /// </summary>
        private ArrayList GetDatabaseInsertScript(string dbName)
		{
            ArrayList retVal = new ArrayList();
			
			// The placeholders are filled as user {1}, password {5}, server {0}, and file name =
			// Prefix {2} + database name {3} + Postfix {4}.
			string connectionString = 
				"user id={1};password={5};Data Source={0};AttachDBFileName={2}{3}{4};packet size=4096;";
			connectionString = string.Format(connectionString, 
				SourceServer.ServerName, 
                SourceServer.UserName, 
                SourceServer.Prefix, 
				dbName,
                SourceServer.Postfix,
                SourceServer.Password);


            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                try
                {
                    foreach (TableInfo info in Scripts.TablesNames)
                    {
                        retVal.AddRange(GetTableInsertScript(info.tableName, sqlConnection, dbName));
                    }
                }
                finally
                {
                    sqlConnection.Close();
                }
            }
			return retVal;
		}
        /// <summary>
        /// Tables with an empty default-column name get no trigger. Otherwise
        /// Scripts.CreateTriggerScript is filled with the prefixed database name as {0}, the table
        /// as {1} and the column as {2}.
        /// </summary>
        private void CreateTableTrigger(TableInfo info, MySqlConnection sqlConnection, string dbName)
        {
            if (info.defColName == "")
            {
                return;
            }
            string script = string.Format(Scripts.CreateTriggerScript, dbName, info.tableName, info.defColName);

            MySqlCommand cmd = new MySqlCommand(script, sqlConnection);

            cmd.ExecuteNonQuery();
        }
		/// <summary>
		/// For each database in turn, this builds the statements, inserts them and runs the
		/// procedure script. The first exception shows a message, sets hasErrors and skips the
		/// remaining databases.
		/// </summary>
		public void MoveData(bool isSaveScripts)
		{
			try
			{
				ArrayList scripts;

			    foreach(string dbName in Scripts.DBNames)
				{	
					scripts = GetDatabaseInsertScript(dbName);
					InsertData(dbName, scripts, isSaveScripts); 
					ExecuteProcedures(dbName);
				}
			}
			catch	(Exception ex)
			{
                MessageBox.Show(ex.Message, "MySqlDataTransferTool");
				hasErrors = true;
			}
            // Runs even after an error above, and reports its own errors separately.
            CreateTriggers();
		}
        /// <summary>
        /// The cursor into the procedure script and the keyword flag used by GetNextCommand. They
        /// persist between calls and are reset only when the script has been fully consumed.
        /// </summary>
        int startIndex = 0;
        bool isCreate = true;

        /// <summary>
        /// Connects directly to the prefixed destination database and runs each piece of the
        /// procedure script, in order, until GetNextCommand returns an empty string. Exceptions are
        /// not caught here and pass to the caller.
        /// </summary>
        public void ExecuteProcedures(string dbName)
        {
            string cmdScript;            

            string connectionString = string.Format("server = {0}; uid = {1}; password = {2}; database = {3}{4};", DestinationServer.ServerName, DestinationServer.UserName, DestinationServer.Password, DestinationServer.Prefix, dbName);
            using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
            {
                MySqlCommand sqlCommand = new MySqlCommand("", sqlConnection);
                sqlConnection.Open();
                try
                {
                    while((cmdScript = GetNextCommand(dbName)) != "")
                    {
                        sqlCommand.CommandText = cmdScript;
                            sqlCommand.ExecuteNonQuery();
                    }
                }
                finally
                {
                    sqlConnection.Close();
                }
            }
        }
        /// <summary>
        /// Runs each INSERT statement on the prefixed destination database and, if asked, saves a
        /// copy of each to disk. Any failure is rethrown and stops the remaining statements.
        /// </summary>
        public void InsertData(string dbName, ArrayList scripts, bool isSaveScripts)
		{
            // Keeps file numbers increasing across repeated calls for the same database and starts
            // again at 1 for a new one.
            if (prevDbName != dbName)
            {
                dbScriptCount = 1;
            }
			string connectionString = 
				"server = {0}; uid = {1}; password = {2}; database={3}{4}; pooling=false;";

			connectionString = string.Format(connectionString, 
				DestinationServer.ServerName, 
                DestinationServer.UserName, 
                DestinationServer.Password,
                DestinationServer.Prefix,
                dbName);
			foreach(string s in scripts)
			{
                // Each statement gets its own connection with pooling turned off, so every batch
                // runs in a fresh session.
                using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    // Foreign key checks are turned off for the session so that tables can be
                    // filled in list order regardless of references between them. They are turned
                    // back on only after the insert succeeds.
                    MySqlCommand sqlCommand = new MySqlCommand("SET FOREIGN_KEY_CHECKS=0;", sqlConnection);
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.CommandText = s;
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                    }
                    catch (Exception )
                    {
                        throw;
                    }
                    if (isSaveScripts)
                    {
                        StoreScript(dbName, s);
                    }
                    dbScriptCount ++;
                    sqlCommand.CommandText = "SET FOREIGN_KEY_CHECKS=1;";
                    sqlCommand.ExecuteNonQuery();
                    prevDbName = dbName;
                }
			}

		}
        /// <summary>
        /// Writes one statement to Scripts\&lt;dbName&gt;&lt;number&gt;.sql under the current
        /// working directory, creating the folder if it is missing. An existing file with the same
        /// name is overwritten.
        /// </summary>
        void StoreScript(string dbName, string script)
        {
            // Removes the destination prefix from qualified names, so with prefix "pre_" and
            // database "db" the text `pre_db`. becomes `db`., which makes the saved script
            // independent of the prefix.
            script = script.Replace(string.Format("`{0}{1}`.", DestinationServer.Prefix, dbName), string.Format("`{0}`.", dbName));
            string  scriptsDir = Environment.CurrentDirectory + "\\Scripts";
            DirectoryInfo di = new DirectoryInfo(scriptsDir);
            di.Create();
            StreamWriter sw = new StreamWriter(Path.Combine(scriptsDir, dbName + dbScriptCount + ".sql"));
            try
            {
               sw.Write(script);
            }
            catch (Exception)
            {
            }
            finally
            {
                sw.Close();
            }
        }
        /// <summary>
        /// Escapes MySQL special characters in a string literal value and passes null through
        /// unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }
        /// <summary>
        /// Creates a MySQL account with the given credentials, grants it rights on each prefixed
        /// database, and then grants execute, select, delete, insert and update on the mysql
        /// schema. Any failure after the create step shows a message and sets hasErrors.
        /// </summary>
        public void CreateSitecoreUser(string userName, string password)
        {
			string connectionString = string.Format("server = {0}; uid = {1}; password = {2}", 
				DestinationServer.ServerName, 
                DestinationServer.UserName, 
                DestinationServer.Password);
            using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
            {
                MySqlCommand cmd = new MySqlCommand("", sqlConnection);
                sqlConnection.Open();
                try
                {
                    cmd.CommandText = string.Format(Scripts.UserCreateScript, EscapeSql(userName), EscapeSql(password));
                    // A failure of the create statement is ignored, and the grants are still
                    // attempted.
                    try 
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {}
                    foreach (string dbName in Scripts.DBNames)
                    {
                        cmd.CommandText = string.Format(Scripts.UserRightsScript, DestinationServer.Prefix, dbName, EscapeSql(userName));
                        cmd.ExecuteNonQuery();
                    }
                    cmd.CommandText = string.Format("grant execute , select, delete, insert, update on mysql.* to '{0}'", EscapeSql(userName));
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    hasErrors = true;
                    MessageBox.Show("Error. Can not create '" + userName + "' user", "MySqlDataTransferTool");
                }
            }
        }
	}
}
