/*
 * For MySQL 4, which has no stored procedures and no CALL: a procedure, named or as "CALL p_X({0}, ...)", runs as
 * the plain SQL of its body in sql/procedures.sql, its parameters replaced by the caller's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
namespace Sitecore.Data.DataProviders.MySql.Procedures {
    public class EmulationProcedureAdapter : ProcedureAdapter {
        /// <summary>
        /// Filled once, on the first use of Procedures, and shared by every instance; names match
        /// regardless of case.
        /// </summary>
        private static Dictionary<string, KeyValuePair<string[], string>> procedures;
        protected override string GetProcedureText(string procedure, string[] parameterNames) {
            KeyValuePair<string[], string> definition;
            if (!Procedures.TryGetValue(procedure, out definition)) {
                throw new ArgumentException("Unknown procedure: " + procedure);
            }
            string text = definition.Value;
            // Each declared parameter, as a whole word, is replaced by the caller's name at the
            // same position; e.g. body "WHERE ID = pItemID" with parameter pItemID and names
            // {"?ItemID"} becomes "WHERE ID = ?ItemID". parameterNames needs at least as many
            // entries as the definition has.
            for (int i = 0; i < definition.Key.Length; i++) {
                text = Regex.Replace(text, @"\b" + definition.Key[i] + @"\b", parameterNames[i]);
            }
            return text;
        }
        protected override string GetStatementText(string text) {
            // Only text that is wholly one CALL statement is rewritten, and any other text passes
            // through unchanged; group 1 is the procedure name and group 2 the argument list.
            Match call = Regex.Match(text, @"^\s*CALL\s+(\w+)\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!call.Success) {
                return text;
            }
            // The arguments split on each comma and are trimmed; e.g. "CALL p_X({0}, {1})" gives
            // "{0}" and "{1}", which take the places of the procedure's parameters and become ?p0
            // and ?p1 in ProcedureAdapter.CreateCommand.
            string[] arguments = call.Groups[2].Value.Split(',');
            for (int i = 0; i < arguments.Length; i++) {
                arguments[i] = arguments[i].Trim();
            }
            return GetProcedureText(call.Groups[1].Value, arguments);
        }
        // Name -> (parameter names, body) of each "CREATE PROCEDURE name(IN p TYPE, ...)" ... "$$" in sql/procedures.sql.
        private static Dictionary<string, KeyValuePair<string[], string>> Procedures {
            get {
                if (procedures == null) {
                    Dictionary<string, KeyValuePair<string[], string>> result = new Dictionary<string, KeyValuePair<string[], string>>(StringComparer.OrdinalIgnoreCase);
                    string script;
                    using (Stream stream = typeof(EmulationProcedureAdapter).Assembly.GetManifestResourceStream("Sitecore.Data.MySql.procedures.sql")) {
                        script = new StreamReader(stream).ReadToEnd();
                    }
                    // In each match, group 1 is the name, group 2 the parameter list on the same
                    // line, and group 3 the body up to $$, without the enclosing BEGIN and END.
                    foreach (Match match in Regex.Matches(script, @"CREATE PROCEDURE (\w+)\(([^\n]*)\)\r?\n(?:BEGIN\s)?(.*?)(?:\sEND)?\$\$", RegexOptions.Singleline)) {
                        List<string> names = new List<string>();
                        foreach (string parameter in match.Groups[2].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
                            // A declaration such as "IN pItemID VARCHAR(36)" gives its second
                            // word, the parameter name.
                            names.Add(parameter.Trim().Split(' ')[1]);
                        }
                        result[match.Groups[1].Value] = new KeyValuePair<string[], string>(names.ToArray(), match.Groups[3].Value);
                    }
                    procedures = result;
                }
                return procedures;
            }
        }
    }
}
