// Stands in for SQL Server's batch execution: runs each statement of a batch on the session's SQLite database and
// takes itself the statements SQLite has no form of (IF … ELSE, BEGIN … END, USE, CREATE/DROP DATABASE, transactions, PRINT, EXEC,
// sp_rename of a table).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace SqlServerStandIn
{
    public class Batch
    {
        readonly Session session;
        readonly byte doneToken;
        IDictionary<string, object> parameters;
        List<Token> current;

        public Batch(Session session, byte doneToken)
        {
            this.session = session;
            this.doneToken = doneToken;
        }

        /// <summary>Runs a batch; writes its results, or its first error, to the session's reply. False on error.</summary>
        public bool Execute(string text, IDictionary<string, object> parameters)
        {
            this.parameters = parameters ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            SqlError error;
            try
            {
                Run(TSql.Tokenize(text));
                if (doneToken == Session.DoneToken)
                    session.Done(doneToken, 0, 0, 0);
                return true;
            }
            catch (SqlError e)
            {
                error = e;
            }
            catch (SQLiteException e)
            {
                error = Map(e);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                // SQL Server reports conversion failures under several error numbers. Here every
                // .NET format, cast, overflow or argument exception becomes error 245.
                error = new SqlError(245, "Conversion failed: " + e.Message);
            }
            // Each failing statement is also written to standard error, which SQL Server does not
            // do for client errors.
            Console.Error.WriteLine("Error " + error.Number + ": " + error.Message + (current == null ? "" : " in: " + TSql.Render(current)));
            session.Error(error);
            session.Done(doneToken, Session.Failed, 0, 0);
            return false;
        }

        void Run(List<Token> tokens)
        {
            foreach (var statement in TSql.SplitStatements(tokens))
                Statement(statement);
        }

        void Done()
        {
            session.Done(doneToken, Session.More, 0, 0);
        }

        void Statement(List<Token> s)
        {
            current = s;
            var first = s[0];
            var second = s.Count > 1 ? s[1] : new Token(TokenKind.Symbol, "");
            if (first.Is("IF"))
                If(s);
            else if (first.Is("BEGIN") && (second.Is("TRAN") || second.Is("TRANSACTION")))
            {
                session.Begin();
                Done();
            }
            else if (first.Is("BEGIN"))
            {
                int end = TSql.Close(s, 0);
                Run(s.GetRange(1, end - 1));
                if (end + 1 < s.Count)
                    Statement(s.GetRange(end + 1, s.Count - end - 1));
            }
            else if (first.Is("COMMIT") || first.Is("ROLLBACK"))
            {
                if (first.Is("COMMIT"))
                    session.Commit();
                else
                    session.Rollback(true);
                Done();
            }
            else if (first.Is("USE"))
            {
                session.Use(second.Bare);
                Done();
            }
            else if (first.Is("CREATE") && second.Is("DATABASE"))
            {
                Catalog.Create(s[2].Bare);
                Done();
            }
            else if (first.Is("DROP") && second.Is("DATABASE"))
            {
                bool ifExists = s.Count > 3 && s[2].Is("IF") && s[3].Is("EXISTS");
                foreach (var name in s.Skip(ifExists ? 4 : 2).Where(t => t.IsIdentifier).Select(t => t.Bare))
                    if (!ifExists || Catalog.Exists(name))
                        Catalog.Drop(name, session);
                Done();
            }
            else if ((first.Is("ALTER") && second.Is("DATABASE")) || (first.Is("SET") && !second.Text.StartsWith("@")))
                Done();
            else if (first.Is("DECLARE") || first.Is("SET"))
                throw new SqlError(50000, "The stand-in keeps no variables: " + TSql.Render(s));
            else if (first.Is("PRINT"))
            {
                session.Info(0, Types.Text(Scalar(new[] { new Token(TokenKind.Word, "SELECT") }.Concat(s.Skip(1)).ToList())));
                Done();
            }
            else if ((first.Is("EXEC") || first.Is("EXECUTE")) && second.IsSymbol("(") && s.Count > 2 && s[2].Kind == TokenKind.String)
                Run(TSql.Tokenize(s[2].Bare));
            else if ((first.Is("EXEC") || first.Is("EXECUTE")) && second.Is("sp_rename") && s.Count > 4 && s[2].Kind == TokenKind.String && s[4].Kind == TokenKind.String)
                Query(TSql.Tokenize("ALTER TABLE [" + s[2].Bare + "] RENAME TO [" + s[4].Bare + "]"));
            else if (first.Is("EXEC") || first.Is("EXECUTE"))
                throw new SqlError(2812, "Could not find stored procedure '" + second.Bare + "'.");
            else
                Query(s);
        }

        /// <summary>IF condition statement [ELSE statement]; a statement may be a BEGIN … END block.</summary>
        void If(List<Token> s)
        {
            int body = TSql.Find(s, 1, TSql.StartsStatement);
            if (body < 0)
                throw new SqlError(102, "Incorrect syntax near 'IF'.");
            var condition = new List<Token>(TSql.Tokenize("SELECT CASE WHEN"));
            condition.AddRange(s.GetRange(1, body - 1));
            condition.AddRange(TSql.Tokenize("THEN 1 ELSE 0 END"));
            bool value = Types.Long(Scalar(condition)) == 1;

            int end, elseAt;
            if (s[body].Is("BEGIN") && !(body + 1 < s.Count && (s[body + 1].Is("TRAN") || s[body + 1].Is("TRANSACTION"))))
            {
                end = TSql.Close(s, body);
                elseAt = end + 1 < s.Count && s[end + 1].Is("ELSE") ? end + 1 : -1;
            }
            else
            {
                elseAt = TSql.Find(s, body, t => t.Is("ELSE"));
                end = (elseAt < 0 ? s.Count : elseAt) - 1;
            }
            if (value)
                Statement(s.GetRange(body, end - body + 1));
            else if (elseAt >= 0 && elseAt + 1 < s.Count)
                Statement(s.GetRange(elseAt + 1, s.Count - elseAt - 1));
            if (elseAt < 0 && end + 1 < s.Count)
                Statement(s.GetRange(end + 1, s.Count - end - 1));
        }

        object Scalar(List<Token> tokens)
        {
            using (var command = Command(new Rewriter(session).Rewrite(tokens), tokens))
            {
                var value = command.ExecuteScalar();
                return value ?? DBNull.Value;
            }
        }

        void Query(List<Token> s)
        {
            var rewriter = new Rewriter(session);
            var sql = rewriter.Rewrite(s);
            using (var command = Command(sql, s))
            {
                var reader = command.ExecuteReader();
                if (reader.FieldCount > 0)
                {
                    using (reader)
                        session.Done(doneToken, Session.More | Session.Count, 0xC1, ResultSet(reader));
                }
                else
                {
                    reader.Close();
                    var verb = s[0].Text.ToUpperInvariant();
                    int code = verb == "INSERT" ? 0xC3 : verb == "UPDATE" ? 0xC5 : verb == "DELETE" ? 0xC4 : 0;
                    session.Done(doneToken, code == 0 ? Session.More : Session.More | Session.Count, code, Math.Max(0, reader.RecordsAffected));
                }
            }
            foreach (var after in rewriter.After)
                using (var command = new SQLiteCommand(after, session.Connection))
                    command.ExecuteNonQuery();
        }

        SQLiteCommand Command(string sql, List<Token> tokens)
        {
            var command = new SQLiteCommand(sql, session.Connection);
            foreach (var name in tokens.Where(t => t.Kind == TokenKind.Word && t.Text.StartsWith("@") && !t.Text.StartsWith("@@"))
                                       .Select(t => t.Text).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                object value;
                if (!parameters.TryGetValue(name, out value))
                    throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
                command.Parameters.Add(new SQLiteParameter(name, value));
            }
            return command;
        }

        /// <summary>COLMETADATA and ROW tokens of a result; the type of each column is the SQL Server type it was declared with.</summary>
        long ResultSet(SQLiteDataReader reader)
        {
            int n = reader.FieldCount;
            var columns = new Column[n];
            var declared = new bool[n];
            for (int i = 0; i < n; i++)
            {
                columns[i] = new Column { Name = reader.GetName(i), Table = reader.GetTableName(i) };
                declared[i] = Types.FromDeclared(reader.GetDataTypeName(i), columns[i]);
            }
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = Raw(reader, i);
                rows.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                var values = rows.Select(r => r[i]);
                if (declared[i])
                    Types.Fit(columns[i], values);
                else
                    Types.Infer(columns[i], values);
            }
            var w = new TdsWriter();
            w.Byte(0x81);
            w.UShort(n);
            foreach (var column in columns)
                Types.WriteType(w, column);
            foreach (var row in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < n; i++)
                    Types.WriteValue(w, columns[i], row[i]);
            }
            session.Response.Bytes(w.Stream.ToArray());
            return rows.Count;
        }

        static object Raw(SQLiteDataReader reader, int i)
        {
            switch (reader.GetFieldAffinity(i))
            {
                case TypeAffinity.Int64: return reader.GetInt64(i);
                case TypeAffinity.Double: return reader.GetDouble(i);
                case TypeAffinity.Text: return reader.GetString(i);
                case TypeAffinity.Blob:
                    var bytes = new byte[reader.GetBytes(i, 0, null, 0, 0)];
                    reader.GetBytes(i, 0, bytes, 0, bytes.Length);
                    return bytes;
                default: return DBNull.Value;
            }
        }

        /// <summary>The SQL Server error (number and text) for a SQLite error.</summary>
        SqlError Map(SQLiteException e)
        {
            var lines = e.Message.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var detail = lines[lines.Length - 1];
            var verb = current == null ? "INSERT" : current[0].Text.ToUpperInvariant();
            var target = current == null ? null : current.SkipWhile(t => t.Is(verb) || t.Is("INTO") || t.Is("FROM")).FirstOrDefault(t => t.IsIdentifier);
            var table = "dbo." + (target == null ? "?" : target.Bare);
            Func<string, string> after = prefix => detail.Substring(detail.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length).Trim();
            if (detail.Contains("FOREIGN KEY constraint failed"))
                return new SqlError(547, verb == "DELETE"
                    ? "The DELETE statement conflicted with the REFERENCE constraint. The conflict occurred in database \"" + session.Database + "\", table \"" + table + "\"."
                    : "The " + verb + " statement conflicted with the FOREIGN KEY constraint. The conflict occurred in database \"" + session.Database + "\", table \"" + table + "\".");
            // Every SQLite UNIQUE failure is reported as a PRIMARY KEY violation (2627). SQL
            // Server tells these apart: 2627 names the PRIMARY KEY or UNIQUE constraint, and 2601
            // is raised for a unique index.
            if (detail.Contains("UNIQUE constraint failed:"))
                return new SqlError(2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object '" + table + "'. The duplicate key columns: (" + after("failed:") + ").", 14);
            if (detail.Contains("NOT NULL constraint failed:"))
                return new SqlError(515, "Cannot insert the value NULL into column '" + after("failed:") + "', table '" + session.Database + "." + table + "'; column does not allow nulls. " + verb + " fails.");
            if (detail.Contains("no such table:"))
                return new SqlError(208, "Invalid object name '" + after("no such table:") + "'.");
            if (detail.Contains("no such column:"))
                return new SqlError(207, "Invalid column name '" + after("no such column:") + "'.");
            // SQL Server uses error 2714 for tables, but an existing index gives a different error
            // there (1913). Here any SQLite "already exists" message becomes 2714.
            if (detail.Contains(" already exists"))
                return new SqlError(2714, "There is already an object named '" + detail.Replace(" already exists", "").Split(' ').Last() + "' in the database.");
            if (detail.Contains("syntax error"))
                return new SqlError(102, "Incorrect syntax " + detail.Replace(": syntax error", "") + " (as the stand-in ran it on SQLite: " + Rendered() + ").", 15);
            return new SqlError(50000, detail + " (as the stand-in ran it on SQLite: " + Rendered() + ").");
        }

        string Rendered()
        {
            try { return current == null ? "" : new Rewriter(session).Rewrite(current); }
            catch (Exception) { return TSql.Render(current); }
        }
    }
}
