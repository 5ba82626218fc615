// Stands in for SQL Server's T-SQL front end: cuts a batch into tokens and statements and rewrites
// the T-SQL that the project's code and scripts send into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns T-SQL text into tokens, then into statements cut at a top-level ';' or GO, then into
    /// SQLite text. Where SQL Server would act on a clause, the rewrite often drops or narrows it
    /// instead: index options, filegroups, CONVERT styles and TOP PERCENT are examples. IDENTITY
    /// and timestamp columns are filled by triggers that the Rewriter queues in After.
    /// </summary>
    public enum TokenKind { Word, Name, String, Number, Symbol }

    public class Token
    {
        public TokenKind Kind;
        public string Text;

        public Token(TokenKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public bool Is(string word)
        {
            return Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSymbol(string symbol)
        {
            return Kind == TokenKind.Symbol && Text == symbol;
        }

        /// <summary>An identifier without its brackets or quotes; a string literal without its quotes.</summary>
        public string Bare
        {
            get
            {
                if (Kind == TokenKind.Name)
                    return Text.Substring(1, Text.Length - 2).Replace(Text[0] == '[' ? "]]" : "\"\"", Text[0] == '[' ? "]" : "\"");
                if (Kind == TokenKind.String)
                    return Text.Substring(1, Text.Length - 2).Replace("''", "'");
                return Text;
            }
        }

        public bool IsIdentifier
        {
            get { return Kind == TokenKind.Name || (Kind == TokenKind.Word && !Text.StartsWith("@")); }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class TSql
    {
        public static string Quote(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        public static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    continue;
                }
                int start = i;
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
                {
                    start = ++i;
                    c = '\'';
                }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    i++;
                    while (i < n && !(sql[i] == close && (i + 1 >= n || sql[i + 1] != close))) i += sql[i] == close ? 2 : 1;
                    i = Math.Min(i + 1, n);
                    tokens.Add(new Token(c == '\'' ? TokenKind.String : TokenKind.Name, sql.Substring(start, i - start)));
                    continue;
                }
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    var hex = sql.Substring(start + 2, i - start - 2);
                    tokens.Add(new Token(TokenKind.Number, "X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'"));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.' ||
                                     ((sql[i] == '+' || sql[i] == '-') && (sql[i - 1] == 'e' || sql[i - 1] == 'E')))) i++;
                    tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start)));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    tokens.Add(new Token(TokenKind.Word, sql.Substring(start, i - start)));
                    continue;
                }
                var two = i + 1 < n ? sql.Substring(i, 2) : "";
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||" || two == "!<" || two == "!>")
                {
                    tokens.Add(new Token(TokenKind.Symbol, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                    i += 2;
                    continue;
                }
                tokens.Add(new Token(TokenKind.Symbol, c.ToString()));
                i++;
            }
            return tokens;
        }

        public static string Render(IEnumerable<Token> tokens)
        {
            var text = new StringBuilder();
            Token previous = null;
            foreach (var t in tokens)
            {
                bool tight = previous == null || previous.IsSymbol("(") || previous.IsSymbol(".") || t.IsSymbol(")") || t.IsSymbol(",") ||
                             t.IsSymbol(".") || (t.IsSymbol("(") && previous.Kind == TokenKind.Word);
                text.Append(tight ? "" : " ").Append(t.Text);
                previous = t;
            }
            return text.ToString();
        }

        /// <summary>How a token changes the nesting of blocks: BEGIN/CASE open one, END closes one.</summary>
        static int BlockStep(List<Token> tokens, int i)
        {
            var t = tokens[i];
            if (t.Is("CASE")) return 1;
            if (t.Is("END")) return -1;
            if (t.Is("BEGIN"))
            {
                var next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                return next != null && (next.Is("TRAN") || next.Is("TRANSACTION") || next.Is("DISTRIBUTED")) ? 0 : 1;
            }
            return 0;
        }

        /// <summary>Cuts a batch into statements at each ';' outside parentheses and BEGIN…END blocks.</summary>
        public static List<List<Token>> SplitStatements(List<Token> tokens)
        {
            var statements = new List<List<Token>>();
            var current = new List<Token>();
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                if (t.IsSymbol("(")) depth++;
                else if (t.IsSymbol(")")) depth--;
                else depth += BlockStep(tokens, i);
                if (depth == 0 && t.IsSymbol(";"))
                {
                    Add(statements, current);
                    current = new List<Token>();
                }
                else if (depth == 0 && t.Is("GO"))
                {
                    Add(statements, current);
                    current = new List<Token>();
                }
                else
                {
                    current.Add(t);
                }
            }
            Add(statements, current);
            return statements;
        }

        static void Add(List<List<Token>> statements, List<Token> statement)
        {
            if (statement.Count == 0)
                return;
            if (statement[0].Is("ELSE") && statements.Count > 0)
                statements[statements.Count - 1].AddRange(statement);
            else
                statements.Add(statement);
        }

        /// <summary>Index of the token that closes the group opened at <paramref name="open"/> ('(' or BEGIN/CASE).</summary>
        public static int Close(List<Token> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                if (tokens[i].IsSymbol("(")) depth++;
                else if (tokens[i].IsSymbol(")")) depth--;
                else depth += BlockStep(tokens, i);
                if (depth == 0)
                    return i;
            }
            return tokens.Count - 1;
        }

        /// <summary>Index of the first token at nesting depth 0 from <paramref name="from"/> that matches, or -1.</summary>
        public static int Find(List<Token> tokens, int from, Func<Token, bool> match)
        {
            for (int i = from; i < tokens.Count; i++)
            {
                if (match(tokens[i]))
                    return i;
                if (tokens[i].IsSymbol("(") || BlockStep(tokens, i) > 0)
                    i = Close(tokens, i);
            }
            return -1;
        }

        static readonly string[] StatementWords =
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "EXEC", "EXECUTE", "BEGIN", "SET", "DECLARE",
            "PRINT", "RETURN", "USE", "TRUNCATE", "IF", "COMMIT", "ROLLBACK", "WITH"
        };

        public static bool StartsStatement(Token t)
        {
            return t.Kind == TokenKind.Word && StatementWords.Any(t.Is);
        }
    }

    /// <summary>Rewrites one T-SQL statement (as tokens) into SQLite text.</summary>
    public class Rewriter
    {
        readonly Session session;
        readonly List<Token> output = new List<Token>();
        readonly Dictionary<int, string> limits = new Dictionary<int, string>();

        /// <summary>Statements to run after the rewritten one (the triggers that fill IDENTITY and timestamp columns).</summary>
        public readonly List<string> After = new List<string>();

        public Rewriter(Session session)
        {
            this.session = session;
        }

        static readonly HashSet<string> AliasStoppers = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WHERE", "ORDER", "GROUP", "HAVING", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "ON", "UNION",
            "EXCEPT", "INTERSECT", "LIMIT", "SET", "VALUES", "SELECT", "WITH"
        };

        static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "uniqueidentifier", "nvarchar", "varchar", "nchar", "char", "ntext", "text", "sysname", "xml"
        };

        public string Rewrite(List<Token> tokens)
        {
            tokens = ConvertToCast(tokens);
            if (tokens.Count > 1 && tokens[0].Is("CREATE") && tokens[1].Is("TABLE"))
                tokens = CreateTable(tokens);
            else if (tokens.Count > 2 && tokens[0].Is("ALTER") && tokens[1].Is("TABLE"))
            {
                int add = TSql.Find(tokens, 2, t => t.Is("ADD"));
                if (add > 0 && add + 1 < tokens.Count && !tokens[add + 1].Is("CONSTRAINT"))
                    tokens = tokens.Take(add + 1).Concat(Column(tokens.Skip(add + 1).ToList(), null, null)).ToList();
            }
            else if (tokens.Count > 2 && tokens[0].Is("DROP") && tokens[1].Is("INDEX"))
            {
                int on = TSql.Find(tokens, 2, t => t.Is("ON"));
                var name = on > 0 ? tokens[on - 1] : tokens[tokens.Count - 1];
                return "DROP INDEX " + name.Text;
            }
            else if (tokens.Count > 1 && tokens[0].Is("TRUNCATE") && tokens[1].Is("TABLE"))
                tokens = new[] { new Token(TokenKind.Word, "DELETE"), new Token(TokenKind.Word, "FROM") }.Concat(tokens.Skip(2)).ToList();
            else if (tokens.Count > 1 && tokens[0].Is("DELETE") && !tokens[1].Is("FROM"))
                tokens.Insert(1, new Token(TokenKind.Word, "FROM"));
            else if (tokens.Count > 1 && tokens[0].Is("INSERT") && !tokens[1].Is("INTO"))
                tokens.Insert(1, new Token(TokenKind.Word, "INTO"));

            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                var next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                if (t.IsSymbol("("))
                {
                    if (next != null && next.Is("max") && i + 2 < tokens.Count && tokens[i + 2].IsSymbol(")"))
                    {
                        i += 2;
                        continue;
                    }
                    depth++;
                }
                else if (t.IsSymbol(")"))
                {
                    EmitLimit(depth);
                    depth--;
                }
                if (t.IsIdentifier && (output.Count == 0 || !output[output.Count - 1].IsSymbol(".")) && next != null && next.IsSymbol("."))
                {
                    i = QualifiedName(tokens, i);
                    continue;
                }
                if (t.IsIdentifier && ObjectName(null, t.Bare, next))
                    continue;
                if (t.Is("TOP") && output.Count > 0 && (output[output.Count - 1].Is("SELECT") || output[output.Count - 1].Is("DISTINCT")) && next != null)
                {
                    int end = next.IsSymbol("(") ? TSql.Close(tokens, i + 1) : i + 1;
                    limits[depth] = TSql.Render(tokens.Skip(i + 1).Take(end - i));
                    i = end;
                    // PERCENT is skipped, so TOP 10 PERCENT limits the result to 10 rows, not to a
                    // tenth of the rows as in SQL Server.
                    if (i + 1 < tokens.Count && tokens[i + 1].Is("PERCENT")) i++;
                    continue;
                }
                // Options or hints in WITH (...) are dropped without effect, where SQL Server
                // applies them.
                if (t.Is("WITH") && next != null && next.IsSymbol("("))
                {
                    i = TSql.Close(tokens, i + 1);
                    continue;
                }
                // Included index columns are dropped; SQL Server stores them in the index.
                if (t.Is("INCLUDE") && next != null && next.IsSymbol("("))
                {
                    i = TSql.Close(tokens, i + 1);
                    continue;
                }
                if ((t.Is("ON") || t.Is("TEXTIMAGE_ON")) && next != null && next.IsIdentifier && next.Bare.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase))
                {
                    i++;
                    continue;
                }
                if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED"))
                    continue;
                if (t.Is("COLLATE") && next != null)
                {
                    output.Add(t);
                    // A collation name containing _CS becomes BINARY and every other becomes
                    // NOCASE, so the accent, width and kana settings of SQL Server collations have
                    // no effect.
                    output.Add(new Token(TokenKind.Word, next.Text.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 ? "BINARY" : "NOCASE"));
                    i++;
                    continue;
                }
                if (t.Is("ISNULL") && next != null && next.IsSymbol("("))
                {
                    output.Add(new Token(TokenKind.Word, "IFNULL"));
                    continue;
                }
                // SCOPE_IDENTITY() and @@IDENTITY both become last_insert_rowid(), while SQL
                // Server tells them apart when a trigger inserts; DB_NAME() gives the current
                // database even when an id is passed.
                if ((t.Is("SCOPE_IDENTITY") || t.Is("DB_NAME")) && next != null && next.IsSymbol("("))
                {
                    output.Add(new Token(TokenKind.Word, t.Is("DB_NAME") ? TSql.Quote(session.Database) : "last_insert_rowid()"));
                    i = TSql.Close(tokens, i + 1);
                    continue;
                }
                // DB_ID gives 1 for any existing database, unlike SQL Server, which gives that
                // database's own id; OBJECT_ID ignores a second argument, the object type, which
                // SQL Server checks.
                if ((t.Is("OBJECT_ID") || t.Is("DB_ID")) && next != null && next.IsSymbol("(") && i + 2 < tokens.Count && tokens[i + 2].Kind == TokenKind.String)
                {
                    output.Add(new Token(TokenKind.Word, t.Is("DB_ID") ? (Catalog.Exists(tokens[i + 2].Bare) ? "1" : "NULL") : ObjectId(tokens[i + 2].Bare)));
                    i = TSql.Close(tokens, i + 1);
                    continue;
                }
                // @@ functions other than the five listed give NULL here.
                if (t.Text.StartsWith("@@"))
                {
                    var name = t.Text.ToUpperInvariant();
                    output.Add(new Token(TokenKind.Word,
                        name == "@@IDENTITY" ? "last_insert_rowid()" :
                        name == "@@ROWCOUNT" ? "changes()" :
                        name == "@@TRANCOUNT" ? (session.InTransaction ? "1" : "0") :
                        name == "@@SPID" ? session.Spid.ToString() :
                        name == "@@VERSION" ? TSql.Quote("Microsoft SQL Server 9.00.5000 (stand-in over SQLite)") : "NULL"));
                    continue;
                }
                if (t.Is("AS") && next != null && InCast(output))
                {
                    output.Add(t);
                    output.Add(new Token(TokenKind.Word, CastType(next.Bare)));
                    i++;
                    if (i + 1 < tokens.Count && tokens[i + 1].IsSymbol("("))
                        i = TSql.Close(tokens, i + 1);
                    continue;
                }
                output.Add(t);
            }
            EmitLimit(0);
            return TSql.Render(output);
        }

        void EmitLimit(int depth)
        {
            string limit;
            if (limits.TryGetValue(depth, out limit))
            {
                output.Add(new Token(TokenKind.Word, "LIMIT " + limit));
                limits.Remove(depth);
            }
        }

        /// <summary>True when the last open parenthesis of the output belongs to a CAST.</summary>
        static bool InCast(List<Token> output)
        {
            int depth = 0;
            for (int i = output.Count - 1; i > 0; i--)
            {
                if (output[i].IsSymbol(")")) depth++;
                else if (output[i].IsSymbol("(") && depth-- == 0)
                    return output[i - 1].Is("CAST");
            }
            return false;
        }

        static string CastType(string type)
        {
            switch (type.ToLowerInvariant())
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": return "INTEGER";
                // decimal, numeric and money casts become REAL, a floating type, whereas SQL
                // Server keeps such values exact.
                case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney": return "REAL";
                case "varbinary": case "binary": case "image": return "BLOB";
                default: return "TEXT";
            }
        }

        /// <summary>CONVERT(type, expression[, style]) becomes CAST(expression AS type).</summary>
        static List<Token> ConvertToCast(List<Token> tokens)
        {
            for (int i = 0; i + 1 < tokens.Count; i++)
            {
                if (!tokens[i].Is("CONVERT") || !tokens[i + 1].IsSymbol("("))
                    continue;
                int close = TSql.Close(tokens, i + 1);
                var inner = tokens.Skip(i + 2).Take(close - i - 2).ToList();
                int comma = TSql.Find(inner, 0, t => t.IsSymbol(","));
                if (comma < 0)
                    continue;
                // The style argument is skipped, so CONVERT formats dates and numbers as SQLite's
                // CAST does, not according to the SQL Server style code.
                int style = TSql.Find(inner, comma + 1, t => t.IsSymbol(","));
                var expression = inner.Skip(comma + 1).Take((style < 0 ? inner.Count : style) - comma - 1);
                var cast = new List<Token> { new Token(TokenKind.Word, "CAST"), new Token(TokenKind.Symbol, "(") };
                cast.AddRange(expression);
                cast.Add(new Token(TokenKind.Word, "AS"));
                cast.AddRange(inner.Take(comma));
                cast.Add(new Token(TokenKind.Symbol, ")"));
                tokens = tokens.Take(i).Concat(cast).Concat(tokens.Skip(close + 1)).ToList();
            }
            return tokens;
        }

        /// <summary>a.b, db.schema.object, db..object: keeps what SQLite can resolve and replaces the catalogue views.</summary>
        int QualifiedName(List<Token> tokens, int i)
        {
            var parts = new List<string> { tokens[i].Bare };
            int last = i;
            while (last + 1 < tokens.Count && tokens[last + 1].IsSymbol("."))
            {
                if (last + 2 < tokens.Count && tokens[last + 2].IsIdentifier)
                {
                    parts.Add(tokens[last + 2].Bare);
                    last += 2;
                }
                else if (last + 2 < tokens.Count && tokens[last + 2].IsSymbol("."))
                {
                    parts.Add("");
                    last += 1;
                }
                else
                {
                    break;
                }
            }
            string schema = parts.Count > 1 ? parts[parts.Count - 2] : null;
            string name = parts[parts.Count - 1];
            if (!ObjectName(schema, name, last + 1 < tokens.Count ? tokens[last + 1] : null))
            {
                if (parts.Count == 2 && !string.Equals(schema, "dbo", StringComparison.OrdinalIgnoreCase))
                {
                    output.AddRange(tokens.Skip(i).Take(last - i + 1));
                }
                else
                {
                    output.Add(tokens[last]);
                }
            }
            return last;
        }

        /// <summary>Writes the replacement of a catalogue view, if the name is one.</summary>
        bool ObjectName(string schema, string name, Token next)
        {
            string sql = null;
            bool sys = string.Equals(schema, "sys", StringComparison.OrdinalIgnoreCase);
            bool info = string.Equals(schema, "INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase);
            var lower = name.ToLowerInvariant();
            // Indexes and triggers in sqlite_master are listed in sysobjects too, all with type
            // 'K'; SQL Server's sysobjects lists no indexes and gives triggers type 'TR'.
            if (lower == "sysdatabases" || (sys && lower == "databases"))
                sql = Catalog.DatabasesQuery();
            else if (info && lower == "tables")
                sql = "SELECT " + TSql.Quote(session.Database) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, " +
                      "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master " +
                      "WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite^_%' ESCAPE '^' ORDER BY rowid";
            else if (info && lower == "columns")
                sql = "SELECT " + TSql.Quote(session.Database) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, " +
                      "p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, " +
                      "CASE WHEN p.\"notnull\" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
                      "lower(trim(substr(p.type, 1, instr(p.type || '(', '(') - 1))) AS DATA_TYPE, " +
                      "CASE WHEN instr(p.type, '(') > 0 THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH " +
                      "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite^_%' ESCAPE '^'";
            else if (lower == "sysobjects" || (sys && (lower == "objects" || lower == "tables")))
                sql = "SELECT name COLLATE NOCASE AS name, rowid AS id, rowid AS object_id, " +
                      "CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'K' END AS xtype, " +
                      "CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'K' END AS type FROM sqlite_master " +
                      "WHERE name NOT LIKE 'sqlite^_%' ESCAPE '^'" + (lower == "tables" ? " AND type = 'table'" : "");
            if (sql == null)
                return false;
            output.Add(new Token(TokenKind.Word, "(" + sql + ")"));
            if (next == null || !next.IsIdentifier || AliasStoppers.Contains(next.Text))
                output.Add(new Token(TokenKind.Word, "AS [" + name + "]"));
            return true;
        }

        string ObjectId(string name)
        {
            var bare = TSql.Tokenize(name).Where(t => t.IsIdentifier).Select(t => t.Bare).LastOrDefault() ?? name;
            if (bare.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase))
                return "1";
            return "(SELECT rowid FROM sqlite_master WHERE name = " + TSql.Quote(bare) + " COLLATE NOCASE)";
        }

        /// <summary>Column definitions: IDENTITY and timestamp columns get triggers, text columns compare without case as in SQL Server.</summary>
        List<Token> CreateTable(List<Token> tokens)
        {
            int open = TSql.Find(tokens, 2, t => t.IsSymbol("("));
            if (open < 0)
                return tokens;
            var table = tokens[open - 1];
            int close = TSql.Close(tokens, open);
            var result = tokens.Take(open + 1).ToList();
            var inner = tokens.Skip(open + 1).Take(close - open - 1).ToList();
            int from = 0;
            while (from < inner.Count)
            {
                int comma = TSql.Find(inner, from, t => t.IsSymbol(","));
                int end = comma < 0 ? inner.Count : comma;
                var element = inner.Skip(from).Take(end - from).ToList();
                bool constraint = element.Count > 0 && (element[0].Is("CONSTRAINT") || element[0].Is("PRIMARY") || element[0].Is("UNIQUE") ||
                                                          element[0].Is("FOREIGN") || element[0].Is("CHECK"));
                result.AddRange(constraint ? element : Column(element, table, After));
                if (comma >= 0)
                    result.Add(inner[comma]);
                from = end + 1;
            }
            result.AddRange(tokens.Skip(close));
            return result;
        }

        static List<Token> Column(List<Token> element, Token table, List<string> after)
        {
            if (element.Count < 2)
                return element;
            var column = element[0];
            var type = element[1].Bare.ToLowerInvariant();
            int typeEnd = element.Count > 2 && element[2].IsSymbol("(") ? TSql.Close(element, 2) : 1;
            int identity = element.FindIndex(t => t.Is("IDENTITY"));
            bool stamp = type == "timestamp" || type == "rowversion";
            var result = element.ToList();
            result[1] = new Token(TokenKind.Word, element[1].Bare);
            if (identity > 0)
            {
                int end = identity + 1 < result.Count && result[identity + 1].IsSymbol("(") ? TSql.Close(result, identity + 1) : identity;
                // The seed and increment in IDENTITY(seed, increment) are dropped, so values come
                // from the rowid that SQLite assigns, whatever seed and increment are given.
                result.RemoveRange(identity, end - identity + 1);
                if (result.Any(t => t.Is("PRIMARY")) && (type == "int" || type == "bigint"))
                {
                    result[1] = new Token(TokenKind.Word, "INTEGER");
                    if (typeEnd > 1) result.RemoveRange(2, typeEnd - 1);
                    return result;
                }
            }
            if ((identity > 0 || stamp) && table != null)
            {
                int not = result.FindIndex(t => t.Is("NOT"));
                if (not > 0 && not + 1 < result.Count && result[not + 1].Is("NULL"))
                    result.RemoveRange(not, 2);
                var name = table.Text.Trim('[', ']', '"');
                // A timestamp column gets its table's largest value plus one, on insert and on
                // each update that leaves it unchanged; SQL Server instead gives an 8-byte binary
                // value from one counter for the whole database.
                var value = identity > 0 ? "NEW.rowid" : "(SELECT IFNULL(MAX(" + column.Text + "), 0) + 1 FROM " + table.Text + ")";
                var set = " BEGIN UPDATE " + table.Text + " SET " + column.Text + " = " + value + " WHERE rowid = NEW.rowid; END";
                after.Add("CREATE TRIGGER [" + name + "_" + column.Bare + "_insert] AFTER INSERT ON " + table.Text +
                          (identity > 0 ? " WHEN NEW." + column.Text + " IS NULL" : "") + set);
                if (stamp)
                    after.Add("CREATE TRIGGER [" + name + "_" + column.Bare + "_update] AFTER UPDATE ON " + table.Text +
                              " WHEN NEW." + column.Text + " IS OLD." + column.Text + set);
            }
            // Text columns without COLLATE get NOCASE, which folds only ASCII letters, whereas a
            // case-insensitive SQL Server collation also folds other letters.
            if (TextTypes.Contains(type) && !result.Any(t => t.Is("COLLATE")))
                result.InsertRange(typeEnd + 1, new[] { new Token(TokenKind.Word, "COLLATE"), new Token(TokenKind.Word, "NOCASE") });
            return result;
        }
    }
}
