/*
 * Makes a MySqlCommand of one of the two call forms the provider uses:
 * - a procedure name with name/value pairs ("sc_GetParentID", { "ItemID", id }): the adapter decides how the
 *   procedure runs; the values bind by position to the procedure's parameters;
 * - SQL text with {n} placeholders ("... WHERE name={0}"): {n} is the value of the n-th pair, whose name is a label only.
 */
using System;
using System.Text.RegularExpressions;
using Sitecore.Globalization;
using MySql.Data.MySqlClient;
namespace Sitecore.Data.DataProviders.MySql.Procedures {
    public abstract class ProcedureAdapter {
        public MySqlCommand CreateCommand(string commandText, object[] pairs) {
            MySqlCommand command = new MySqlCommand();
            if (commandText.IndexOf(' ') < 0) {
                string[] names = new string[pairs.Length / 2];
                for (int i = 0; i < names.Length; i++) {
                    names[i] = "?" + pairs[2 * i];
                    command.Parameters.AddWithValue(names[i], ToDbValue(pairs[2 * i + 1]));
                }
                command.CommandText = GetProcedureText(commandText, names);
            } else {
                command.CommandText = Regex.Replace(GetStatementText(commandText), @"\{(\d+)\}", "?p$1");
                for (int i = 0; i < pairs.Length / 2; i++) {
                    command.Parameters.AddWithValue("?p" + i, ToDbValue(pairs[2 * i + 1]));
                }
            }
            return command;
        }
        // The SQL that runs the procedure with the given parameter names, in its parameters' order.
        protected abstract string GetProcedureText(string procedure, string[] parameterNames);
        // The SQL that runs the given text (whose {n} placeholders stay).
        protected virtual string GetStatementText(string text) {
            return text;
        }
        // A value as the tables keep it: an ID as its 36-character guid, a language by name, a version as its number.
        public static object ToDbValue(object value) {
            if (value == null) {
                return DBNull.Value;
            }
            if (value is ID) {
                return ((ID)value).Guid.ToString("D");
            }
            if (value is Language) {
                return value.ToString();
            }
            if (value is Version) {
                return ((Version)value).Number;
            }
            if (value is bool) {
                return (bool)value ? 1 : 0;
            }
            return value;
        }
    }
}
