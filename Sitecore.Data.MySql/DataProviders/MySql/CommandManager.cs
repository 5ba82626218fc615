/*
 * Runs the provider's and the IDTable's commands: a procedure name with name/value pairs, or SQL text with {n}
 * placeholders, made into a command by the ProcedureAdapter. A command runs on the transaction of the open
 * MySqlTransactionScope, else on a connection of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Sitecore.Data.DataProviders.MySql.Procedures;
using Sitecore.Data.Sql;
using MySql.Data.MySqlClient;
namespace Sitecore.Data.DataProviders.MySql {
    public class CommandManager {
        private readonly string connectionString;
        private readonly ProcedureAdapter adapter;
        public CommandManager(string connection, ProcedureAdapter adapter) {
            this.connectionString = connection;
            this.adapter = adapter;
        }
        public void Execute(string command, object[] pairs) {
            Run(adapter.CreateCommand(command, pairs), c => c.ExecuteNonQuery());
        }
        // Every cell of every row, row by row; empty when there is none.
        public ArrayList GetValues(string command, object[] pairs) {
            ArrayList values = new ArrayList();
            Run(adapter.CreateCommand(command, pairs), c => {
                using (MySqlDataReader reader = c.ExecuteReader()) {
                    do {
                        while (reader.Read()) {
                            for (int i = 0; i < reader.FieldCount; i++) {
                                values.Add(reader.GetValue(i));
                            }
                        }
                    } while (reader.NextResult());
                }
                return values.Count;
            });
            return values;
        }
        public void ExecuteNonQuery(SqlBatch batch) {
            foreach (string sql in batch.Statements) {
                MySqlCommand command = new MySqlCommand(sql);
                foreach (KeyValuePair<string, object> parameter in batch.Parameters) {
                    command.Parameters.AddWithValue(parameter.Key, ProcedureAdapter.ToDbValue(parameter.Value));
                }
                Run(command, c => c.ExecuteNonQuery());
            }
        }
        // A command on a new connection, still closed: the caller opens and closes it.
        public IDbCommand CreateCommand(string sql, CommandType type) {
            MySqlCommand command = new MySqlCommand(sql, new MySqlConnection(connectionString));
            command.CommandType = type;
            return command;
        }
        // Closing the reader closes the connection it opened.
        public IDataReader ExecuteReader(string sql, object[] pairs) {
            MySqlCommand command = adapter.CreateCommand(sql, pairs);
            MySqlTransaction transaction = MySqlTransactionScope.CurrentTransaction as MySqlTransaction;
            if (transaction != null) {
                command.Connection = transaction.Connection;
                command.Transaction = transaction;
                return command.ExecuteReader();
            }
            command.Connection = new MySqlConnection(connectionString);
            command.Connection.Open();
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
        private void Run(MySqlCommand command, Func<MySqlCommand, int> action) {
            MySqlTransaction transaction = MySqlTransactionScope.CurrentTransaction as MySqlTransaction;
            try {
                if (transaction != null) {
                    command.Connection = transaction.Connection;
                    command.Transaction = transaction;
                    action(command);
                    return;
                }
                using (MySqlConnection connection = new MySqlConnection(connectionString)) {
                    connection.Open();
                    command.Connection = connection;
                    action(command);
                }
            } catch (MySqlException e) {
                throw new MySqlDataProviderException(e.Message + " (" + command.CommandText + ")", e);
            }
        }
    }
}
