/*
 * Copies databases from SQL Server into Oracle schemas, one table at a time. For each name in
 * Scripts.DBNames, it opens a SQL Server source and an Oracle destination whose user is derived
 * from the prefix and the database name. It sets the session timestamp format and handles the
 * fields tables before the other tables. Each destination table is emptied and then refilled row
 * by row through InsertSqlCommand. Rows with blobs run as single parameterised commands, and all
 * other rows are grouped into anonymous PL/SQL blocks. Progress and errors go to the Events sink.
 */
using System;
using System.Data;
using System.Text;
using Oracle.DataAccess.Client;
using System.Data.SqlClient;
using SqlCommands;

namespace OracleTransferCore
{
    /// <summary>
    /// Does-nothing event sink used as the default, so the migrator can log and count steps before
    /// a caller assigns Events.
    /// </summary>
    class NullEvents : IMigratorEvents
    {
        public void Log(string message)
        {
        }
        public void Error(Exception e)
        {
        }
        public void ResetCounter()
        {
        }
        public void Step()
        {
        }
    }

    public class Migrator
    {
        IMigratorEvents events = new NullEvents();

        public IMigratorEvents Events
        {
            get { return events; }
            set { events = value; }
        }


        MigrationSeverInfo sourceServer;
        OracleMigrationSeverInfo destinationServer;

        public MigrationSeverInfo SourceServer
        {
            get
            {
                if( sourceServer == null )
                {
                    throw new Exception("SourceServer wasn't assigned");
                }
                return sourceServer;
            }
            set { sourceServer = value; }
        }

        public OracleMigrationSeverInfo DestinationServer
        {
            get
            {
                if( destinationServer == null )
                {
                    throw new Exception("DestinationServer wasn't assigned");
                }
                return destinationServer;
            }
            set { destinationServer = value; }
        }

        bool hasErrors = false;

        public bool HasErrors
        {
            get { return hasErrors; }
        }

        /// <summary>
        /// Any exception stops the whole run, including the remaining tables and databases, and is
        /// passed to Events.Error with hasErrors set. Both connections are opened inside the using
        /// blocks, so they are closed on failure as well.
        /// </summary>
        public void MoveData()
        {
            try
            {
                foreach (string dbName in Scripts.DBNames)
                {
                    string sourceConnectionString = String.Format("workstation id={0};packet size=4096;user id={1};data source={0};persist security info=True;initial catalog={2}{3}{4};password={5}",
                        SourceServer.ServerName, SourceServer.UserName, SourceServer.Prefix, dbName, SourceServer.Postfix, SourceServer.Password);

                    using (SqlConnection sourceConnection = new SqlConnection(sourceConnectionString))
                    {
                        string destinationDbName = dbName;
                        // Replace is case-sensitive, so only lowercase "archive" and "recyclebin"
                        // inside the name are shortened.
                        destinationDbName = destinationDbName.Replace("archive", "arc");
                        destinationDbName = destinationDbName.Replace("recyclebin", "recbin");
                        // Placeholder {2} is the prefix and {1} the shortened name, so both the
                        // user id and the password are prefix + name. For example, prefix "p" and
                        // "recyclebin" give "precbin".
                        string destinationConnectionString = String.Format("data source={0};user id={2}{1};password={2}{1}",
                            DestinationServer.ServiceName, destinationDbName, DestinationServer.Prefix);

                        using (OracleConnection destinationConnection = new OracleConnection(destinationConnectionString))
                        {
                            sourceConnection.Open();
                            destinationConnection.Open();

                            OracleCommand command = destinationConnection.CreateCommand();
                            // Sets how timestamps are read from text in this session. A parameter
                            // value of 07/03/2005 14:05:00, for instance, is read with the day
                            // first.
                            command.CommandText = "alter session set  NLS_TIMESTAMP_FORMAT='DD/MM/YYYY HH24:MI:SS'";
                            command.ExecuteNonQuery();
                            command.Dispose();

                            // Fields tables are cleared and copied before the other tables, using
                            // the fields-specific copy routine.
                            foreach (string tableName in Scripts.FieldsTablesNames)
                            {
                                Events.Log("Clearing table: " + dbName + "." + tableName);
                                ClearTable(destinationConnection.CreateCommand(), tableName);
                                Events.Log("Copying table: " + dbName + "." + tableName);
                                CopyFieldsTable(sourceConnection, destinationConnection.CreateCommand(), tableName);
                            }

                            foreach (string tableName in Scripts.TablesNames)
                            {
                                // The history table is skipped for RECYCLEBIN and SECURITY, as in
                                // the MySQL path.
                                if (tableName == "history" && (dbName.ToUpper() == "RECYCLEBIN" || dbName.ToUpper() == "SECURITY"))
                                {
                                    continue;
                                }

                                Events.Log("Clearing table: " + dbName + "." + tableName);
                                ClearTable(destinationConnection.CreateCommand(), tableName);
                                Events.Log("Copying table: " + dbName + "." + tableName);
                                CopyTable(sourceConnection, destinationConnection.CreateCommand(), tableName);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Events.Error(e);
                hasErrors = true;
            }
        }

        /// <summary>
        /// Empties a destination table with a single DELETE run as a PL/SQL block, and disposes the
        /// command afterwards.
        /// </summary>
        void ClearTable(OracleCommand to, string tableName)
        {
             StringBuilder batch = new StringBuilder("DELETE FROM ");
            batch.Append(tableName);
            batch.Append(";");
            using (to)
                ExecuteBatch(batch, to);
        }

        /// <summary>
        /// Copies every row of one source table into the Oracle command's connection and returns
        /// the number of rows read. The destination command is disposed when the copy ends. Blob
        /// rows run at once as single commands; other rows go to the batch, and the tail of the
        /// batch is flushed after the last row.
        /// </summary>
        int CopyTable(IDbConnection from, OracleCommand to, string tableName)
        {
            int resultRowsCount = 0;

            Events.ResetCounter();

            IDbCommand sqlCmd = from.CreateCommand();
            sqlCmd.CommandText = string.Format("SELECT * from {0}", tableName);

            using (to)
            using (IDataReader reader = sqlCmd.ExecuteReader())
            {
                StringBuilder batch = new StringBuilder("");

                InsertSqlCommand command = new InsertSqlCommand();
                command.TableName = tableName;
                command.ParamPrefix = ":";

                while (reader.Read())
                {
                     command.ProcessRecord(reader);

                    // Blob rows are sent as bound parameters through the command and run at once
                    // instead of being added to the batch.
                    if ( command.HasBlob )
                    {
                        // execute single insert
                        command.FillCommand(to);
                        ProcessSingle(to);
                    }
                    else
                    {
                        ProcessBatch(batch, resultRowsCount, to, command);
                    }

                    ++resultRowsCount;
                    command.Reset();
                    Events.Step();
                }
                // Flushes statements still waiting in the batch. An empty batch does nothing.
                ExecuteBatch(batch, to);
            }
            return resultRowsCount;
        }

        /// <summary>
        /// Copies one fields table like CopyTable, with special handling for the value column. Blob
        /// rows with a parameter longer than 2000 characters get an extra nvalue column. Rows
        /// without blobs have their Value column renamed to nValue before batching.
        /// </summary>
        int CopyFieldsTable(IDbConnection from, OracleCommand to, string tableName)
        {
            int resultRowsCount = 0;

            Events.ResetCounter();

            IDbCommand sqlCmd = from.CreateCommand();
            sqlCmd.CommandText = string.Format("SELECT * from {0}", tableName);

            using (to)
            using (IDataReader reader = sqlCmd.ExecuteReader())
            {
                StringBuilder batch = new StringBuilder("");

                InsertSqlCommand command = new InsertSqlCommand();
                command.TableName = tableName;
                command.ParamPrefix = ":";


                while (reader.Read())
                {
                    command.ProcessRecord(reader);

                    if (command.HasBlob)
                    {
                        foreach (SqlCommands.SqlParameter parameter in command.Parameters)
                        {
                            // Only the first parameter over 2000 characters adds the extra column,
                            // because the loop stops there.
                            if (parameter.Value.ToString().Length > 2000)
                            {
                                command.AddColumn("nvalue");
                                command.AddParameter(new SqlCommands.SqlParameter("nvalue", "nvalue", "(BLOB)"));
                                break;
                            }
                        }
                        command.FillCommand(to);
                        ProcessSingle(to);
                    }
                    else
                    {
                        // Renames the column in the generated SQL for batched rows only; blob rows
                        // keep their original column names.
                        command.ReplaceColumn("Value", "nValue");
                        ProcessBatch(batch, resultRowsCount, to, command);
                    }

                    ++resultRowsCount;
                    command.Reset();
                    Events.Step();
                }
                ExecuteBatch(batch, to);
            }

            return resultRowsCount;
        }

        /// <summary>
        /// Adds the row's statement and flushes when the zero-based row index passed in is a
        /// multiple of 10. Index 0 is flushed alone, then indexes 1 to 10 together, and so on. Blob
        /// rows also advance the index without being added, so if a blob row falls on a multiple of
        /// 10, no flush happens there and the batch grows until the next batched multiple of 10.
        /// </summary>
        void ProcessBatch(StringBuilder batch, int resultRowsCount, OracleCommand to, InsertSqlCommand command)
        {
            batch.Append(command.GetSql() + ";");

            if (resultRowsCount % 10 == 0)
            {
                ExecuteBatch(batch, to);
                batch.Remove(0, batch.Length);
            }
        }

        /// <summary>
        /// Runs the filled command and clears its parameters so the same command can be refilled
        /// for the next row. The parameters are cleared only after a successful run, and failures
        /// are wrapped with a generic message.
        /// </summary>
        void ProcessSingle(OracleCommand to)
        {
            try
            {
                to.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                throw new Exception("Can't process command", ex);
            }
            to.Parameters.Clear();
        }

        /// <summary>
        /// Wraps the statements as BEGIN ... END; so that several semicolon-ended statements run in
        /// one round trip. It returns 0 without touching the command when the batch is empty. On
        /// failure, the full batch text goes into the exception message.
        /// </summary>
        int ExecuteBatch(StringBuilder batch, IDbCommand to)
        {
            try{
                if (batch.Length == 0) return 0;
                to.CommandText = string.Format("BEGIN {0} END;", batch);
                return to.ExecuteNonQuery();
            }catch(Exception ex)
            {
                throw new Exception("Cannot execute batch (" + batch.ToString() + ")", ex);
            }
        }
    }
}
