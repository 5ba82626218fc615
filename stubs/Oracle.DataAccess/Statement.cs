// Stands in for the Oracle server's SQL engine (see OracleConnection.cs). Runs a statement as Oracle would on the session's
// schema file: unquoted names fold to upper case and quoted names keep theirs (a table named with another case is not
// found), '' is NULL, :name binds go by position (or by name), a statement may not end in ';'. Users, roles, grants,
// sessions, sequences, BEFORE INSERT triggers that fill a column from a sequence, plain BEGIN ... END; blocks and a closing
// WHERE ROWNUM <= n are run here; the rest goes to SQLite, and its errors come back as the ORA- numbers Oracle gives. Text an
// INSERT gives a DATE or TIMESTAMP column is read in the session's NLS_DATE_FORMAT / NLS_TIMESTAMP_FORMAT (ALTER SESSION SET),
// when one is set.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
  internal static class Statement
  {
    private const string Sequences = "CREATE TABLE IF NOT EXISTS \"ORA$SEQUENCES\" (NAME TEXT PRIMARY KEY, NEXT INTEGER, STEP INTEGER)";
    private const string Triggers = "CREATE TABLE IF NOT EXISTS \"ORA$TRIGGERS\" (NAME TEXT PRIMARY KEY, TABLE_NAME TEXT, COLUMN_NAME TEXT, SEQUENCE_NAME TEXT, STATUS TEXT)";
    private static readonly string[] pairs = { ":=", "||", "<=", ">=", "<>", "!=" };
    private static readonly Regex[] triggerBodies =
    {
      new Regex(@"^SELECT (?<seq>\S+) \. NEXTVAL INTO :NEW \. (?<col>\S+) FROM DUAL ;$"),
      new Regex(@"^:NEW \. (?<col>\S+) := (?<seq>\S+) \. NEXTVAL ;$")
    };

    private static readonly Dictionary<string, string> dateElements = new Dictionary<string, string>
    {
      { "YYYY", "yyyy" }, { "MM", "M" }, { "DD", "d" }, { "HH24", "H" }, { "HH", "h" }, { "MI", "m" }, { "SS", "s" }
    };

    private sealed class Token
    {
      public int Start;
      public string Raw;
      public char Kind; // w word, q quoted name, s string, b bind, n number, p punctuation
      public string Text;
      public string Format; // the .NET form of the date format a string given to this value is read in
    }

    public static OracleException Error(int number, string text)
    {
      return new OracleException(number, "ORA-" + number.ToString("D5") + ": " + text);
    }

    /// <summary>Runs what Oracle itself does for the statement; returns the SQLite command for the rest, or null.</summary>
    public static SQLiteCommand Prepare(OracleConnection c, string sql, OracleParameterCollection parameters, bool bindByName)
    {
      var t = Tokenize(sql);
      if (t.Count == 0)
      {
        throw Error(900, "invalid SQL statement");
      }
      string first = Upper(t, 0), second = Upper(t, 1);
      if (first == "BEGIN")
      {
        Block(c, sql, t, parameters, bindByName);
        return null;
      }
      if (first == "CREATE" && (second == "TRIGGER" || (second == "OR" && Upper(t, 3) == "TRIGGER")))
      {
        CreateTrigger(c, t, second == "TRIGGER" ? 2 : 4, second == "OR");
        return null;
      }
      if (t[t.Count - 1].Raw == ";")
      {
        throw Error(911, "invalid character");
      }
      if (first == "CREATE" || first == "DROP" || first == "ALTER")
      {
        c.KnownNames.Clear();
      }
      switch (first + " " + second)
      {
        case "CREATE USER":
          CreateUser(c, t);
          return null;
        case "DROP USER":
          DropUser(c, t);
          return null;
        case "CREATE ROLE":
          CreateRole(c, t);
          return null;
        case "ALTER SYSTEM":
          KillSession(c, t);
          return null;
        case "ALTER SESSION":
          if (Upper(t, 2) == "SET" && t.Count > 5 && t[5].Kind == 's')
          {
            c.Nls[Upper(t, 3)] = t[5].Raw.Substring(1, t[5].Raw.Length - 2);
          }
          return null;
        case "CREATE SEQUENCE":
          CreateSequence(c, t);
          return null;
        case "DROP SEQUENCE":
          DropSequence(c, t);
          return null;
        case "CREATE TABLE":
          Require(c, "CREATE TABLE");
          for (int i = 0; i < t.Count; i++)
          {
            // storage clauses and length semantics SQLite doesn't take
            if (i + 1 < t.Count && (Upper(t, i) == "TABLESPACE" || (Upper(t, i) == "USING" && Upper(t, i + 1) == "INDEX")))
            {
              t[i].Text = t[i + 1].Text = string.Empty;
            }
            if ((Upper(t, i) == "CHAR" || Upper(t, i) == "BYTE") && t[i - 1].Kind == 'n' && i + 1 < t.Count && t[i + 1].Raw == ")")
            {
              t[i].Text = string.Empty;
            }
          }
          break;
        case "DROP TABLE":
          t.Where(x => x.Kind == 'w' && new[] { "CASCADE", "CONSTRAINTS", "PURGE" }.Contains(x.Raw.ToUpperInvariant())).ToList().ForEach(x => x.Text = string.Empty);
          if (Exists(c.Db, "ORA$TRIGGERS"))
          {
            Run(c.Db, "DELETE FROM \"ORA$TRIGGERS\" WHERE TABLE_NAME = @p0", Name(t[2]));
          }
          break;
      }
      if (first == "GRANT")
      {
        Grant(c, t);
        return null;
      }
      if (first != "CREATE")
      {
        CheckNames(c, t);
      }
      if (first == "INSERT")
      {
        ApplyTriggers(c, t);
        Dates(c, t);
      }
      if (t.Any(x => x.Kind == 'w' && x.Raw.ToUpperInvariant() == "V$SESSION") && c.Session.User == Instance.System)
      {
        Run(c.Db, "DELETE FROM temp.\"V$SESSION\"");
        foreach (var session in c.Instance.Sessions)
        {
          Run(c.Db, "INSERT INTO temp.\"V$SESSION\" VALUES (@p0, @p1, @p2, 'ACTIVE')", session.Sid, session.Serial, session.User);
        }
      }
      // WHERE ROWNUM <= n (or < n) ending the statement: its first rows
      var rownum = t.Count - 4;
      if (rownum > 0 && Upper(t, rownum) == "WHERE" && Upper(t, rownum + 1) == "ROWNUM" && (t[rownum + 2].Raw == "<=" || t[rownum + 2].Raw == "<") && t[rownum + 3].Kind == 'n')
      {
        t[rownum].Text = "LIMIT";
        t[rownum + 3].Text = t[rownum + 2].Raw == "<" ? (long.Parse(t[rownum + 3].Raw) - 1).ToString(CultureInfo.InvariantCulture) : t[rownum + 3].Raw;
        t[rownum + 1].Text = t[rownum + 2].Text = string.Empty;
      }
      return Translate(c, sql, t, parameters, bindByName);
    }

    /// <summary>Runs a SQLite step, giving its errors Oracle's numbers.</summary>
    public static T Execute<T>(SQLiteCommand command, Func<SQLiteCommand, T> step)
    {
      try
      {
        return step(command);
      }
      catch (SQLiteException e)
      {
        var message = e.Message;
        var match = Regex.Match(message, @"NOT NULL constraint failed: ([^.\s]+)\.(\S+)");
        if (match.Success)
        {
          var schema = Path.GetFileNameWithoutExtension(command.Connection.FileName);
          throw Error(1400, "cannot insert NULL into (\"" + schema + "\".\"" + match.Groups[1].Value + "\".\"" + match.Groups[2].Value + "\")");
        }
        if (message.Contains("UNIQUE constraint failed"))
        {
          throw Error(1, "unique constraint violated");
        }
        if (message.Contains("FOREIGN KEY constraint failed"))
        {
          throw command.CommandText.TrimStart().StartsWith("DELETE", StringComparison.OrdinalIgnoreCase)
                  ? Error(2292, "integrity constraint violated - child record found")
                  : Error(2291, "integrity constraint violated - parent key not found");
        }
        if (message.Contains("no such table"))
        {
          throw Error(942, "table or view does not exist");
        }
        match = Regex.Match(message, @"no such column: (\S+)");
        if (match.Success)
        {
          throw Error(904, "\"" + match.Groups[1].Value + "\": invalid identifier");
        }
        if (message.Contains("already exists"))
        {
          throw Error(955, "name is already used by an existing object");
        }
        if (message.Contains("syntax error") || message.Contains("incomplete input"))
        {
          throw Error(900, "invalid SQL statement");
        }
        throw Error(604, "error occurred at recursive SQL level 1: " + message.Replace("\r\n", " "));
      }
    }

    private static SQLiteCommand Translate(OracleConnection c, string sql, List<Token> t, OracleParameterCollection parameters, bool bindByName)
    {
      var command = c.Db.CreateCommand();
      var position = 0;
      foreach (var token in t)
      {
        if (token.Kind == 'b')
        {
          var index = bindByName ? parameters.IndexOf(token.Raw) : position;
          position++;
          if (token.Text != null)
          {
            continue;
          }
          if (index < 0 || index >= parameters.Count)
          {
            throw Error(1008, "not all variables bound");
          }
          token.Text = "@p" + position;
          command.Parameters.AddWithValue(token.Text, Value(parameters[index].Value, token.Format));
        }
        else if (token.Text == null && token.Kind == 'w')
        {
          var name = token.Raw.ToUpperInvariant();
          token.Text = name.IndexOfAny(new[] { '$', '#' }) >= 0 ? "\"" + name + "\"" : name;
        }
        else if (token.Text == null && token.Raw == "''")
        {
          token.Text = "NULL";
        }
      }
      command.CommandText = Rebuild(sql, t);
      return command;
    }

    private static object Value(object value, string format)
    {
      if (value == null || value is DBNull || "".Equals(value))
      {
        return DBNull.Value;
      }
      if (value is bool || value is Guid)
      {
        throw new ArgumentException("Value does not fall within the expected range.");
      }
      return format != null && value is string ? Date((string)value, format) : value;
    }

    private static DateTime Date(string text, string format)
    {
      DateTime date;
      if (!DateTime.TryParseExact(text.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
      {
        throw Error(1861, "literal does not match format string");
      }
      return date;
    }

    /// <summary>Marks the values of INSERT INTO t [(columns)] VALUES (values) that go to a DATE or TIMESTAMP column with the
    /// session's format for it, and turns such string literals into dates.</summary>
    private static void Dates(OracleConnection c, List<Token> t)
    {
      if (Upper(t, 1) != "INTO" || t.Count < 4)
      {
        return;
      }
      var declared = Rows(c.Db, "SELECT name, upper(type) FROM pragma_table_info(@p0)", Name(t[2]));
      var i = 3;
      Token close;
      var columns = t[i].Raw == "(" ? Segments(t, ref i, out close) : null;
      if (Upper(t, i) != "VALUES" || i + 1 >= t.Count || t[i + 1].Raw != "(")
      {
        return;
      }
      i++;
      var values = Segments(t, ref i, out close);
      for (int k = 0; k < values.Count; k++)
      {
        var name = columns == null ? (k < declared.Count ? (string)declared[k][0] : null) : k < columns.Count && columns[k].Count == 1 ? Name(columns[k][0]) : null;
        var type = declared.Where(d => (string)d[0] == name).Select(d => (string)d[1]).FirstOrDefault() ?? string.Empty;
        string format;
        if (values[k].Count != 1 || !(type.StartsWith("DATE") || type.StartsWith("TIMESTAMP")) ||
            !c.Nls.TryGetValue(type.StartsWith("DATE") ? "NLS_DATE_FORMAT" : "NLS_TIMESTAMP_FORMAT", out format))
        {
          continue;
        }
        var value = values[k][0];
        string element;
        value.Format = Regex.Replace(format.ToUpperInvariant(), "YYYY|MM|DD|HH24|HH|MI|SS|\\p{L}", m => dateElements.TryGetValue(m.Value, out element) ? element : "\\" + m.Value);
        if (value.Kind == 's' && value.Raw != "''")
        {
          value.Text = "'" + Date(value.Raw.Substring(1, value.Raw.Length - 2).Replace("''", "'"), value.Format).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
      }
    }

    /// <summary>A table named in another case than its own is not found, as in Oracle.</summary>
    private static void CheckNames(OracleConnection c, List<Token> t)
    {
      for (int i = 1; i < t.Count; i++)
      {
        var keyword = Upper(t, i - 1);
        if ((keyword == "FROM" || keyword == "JOIN" || keyword == "INTO" || keyword == "UPDATE" || keyword == "TABLE") && (t[i].Kind == 'w' || t[i].Kind == 'q'))
        {
          var name = Name(t[i]);
          if (c.KnownNames.Contains(name))
          {
            continue;
          }
          var found = Column(c.Db, "SELECT name FROM sqlite_master WHERE name = @p0 COLLATE NOCASE UNION ALL SELECT name FROM sqlite_temp_master WHERE name = @p0 COLLATE NOCASE", name);
          if (found.Contains(name))
          {
            c.KnownNames.Add(name);
          }
          else if (found.Count > 0)
          {
            throw Error(942, "table or view does not exist");
          }
        }
      }
    }

    private static void Block(OracleConnection c, string sql, List<Token> t, OracleParameterCollection parameters, bool bindByName)
    {
      var end = t.FindLastIndex(x => x.Kind == 'w' && x.Raw.ToUpperInvariant() == "END");
      if (end < 0 || t[t.Count - 1].Raw != ";")
      {
        throw Error(6550, "PLS-00103: Encountered the symbol \"end-of-file\"");
      }
      if (t[end - 1].Raw != ";")
      {
        throw Error(6550, "PLS-00103: Encountered the symbol \"END\"");
      }
      int start = 1, depth = 0;
      for (int i = 1; i < end; i++)
      {
        depth += t[i].Raw == "(" ? 1 : t[i].Raw == ")" ? -1 : 0;
        if (t[i].Raw == ";" && depth == 0)
        {
          var command = i == start || (i == start + 1 && Upper(t, start) == "NULL") ? null : Prepare(c, sql.Substring(t[start].Start, t[i].Start - t[start].Start), parameters, bindByName);
          if (command != null)
          {
            using (command)
            {
              Execute(command, x => x.ExecuteNonQuery());
            }
          }
          start = i + 1;
        }
      }
    }

    private static void Require(OracleConnection c, string privilege)
    {
      if (!Instance.HasPrivilege(c.Session, privilege))
      {
        throw Error(1031, "insufficient privileges");
      }
    }

    private static void CreateUser(OracleConnection c, List<Token> t)
    {
      Require(c, "CREATE USER");
      var user = Name(t[2]);
      if (Upper(t, 3) != "IDENTIFIED" || Upper(t, 4) != "BY" || t.Count < 6)
      {
        throw Error(922, "missing or invalid option");
      }
      var password = t[5].Kind == 'q' ? Name(t[5]) : t[5].Raw;
      var tablespace = "USERS";
      for (int i = 6; i < t.Count - 1; i++)
      {
        if (Upper(t, i) == "TABLESPACE" || Upper(t, i) == "ON")
        {
          var name = Name(t[i + 1]);
          if (!Instance.Tablespaces.Contains(name))
          {
            throw Error(959, "tablespace '" + name + "' does not exist");
          }
          tablespace = Upper(t, i - 1) == "DEFAULT" ? name : tablespace;
        }
      }
      using (var system = c.Instance.OpenFile(Instance.System))
      {
        if (user == Instance.System || Instance.IsRole(system, user) || Scalar(system, "SELECT NAME FROM \"ORA$USERS\" WHERE NAME = @p0", user) != null)
        {
          throw Error(1920, "user name '" + user + "' conflicts with another user or role name");
        }
        Run(system, "INSERT INTO \"ORA$USERS\" VALUES (@p0, @p1, @p2)", user, password, tablespace);
      }
      c.Instance.DeleteSchemaFile(user);
      c.Instance.OpenFile(user).Dispose();
    }

    private static void DropUser(OracleConnection c, List<Token> t)
    {
      Require(c, "DROP USER");
      var user = Name(t[2]);
      using (var system = c.Instance.OpenFile(Instance.System))
      {
        if (Scalar(system, "SELECT NAME FROM \"ORA$USERS\" WHERE NAME = @p0", user) == null)
        {
          throw Error(1918, "user '" + user + "' does not exist");
        }
        if (c.Instance.Sessions.Any(s => s.User == user))
        {
          throw Error(1940, "cannot drop a user that is currently connected");
        }
        if (Upper(t, 3) != "CASCADE")
        {
          using (var schema = c.Instance.OpenFile(user))
          {
            if (Scalar(schema, "SELECT name FROM sqlite_master WHERE name NOT LIKE 'sqlite%'") != null)
            {
              throw Error(1922, "CASCADE must be specified to drop '" + user + "'");
            }
          }
        }
        Run(system, "DELETE FROM \"ORA$USERS\" WHERE NAME = @p0; DELETE FROM \"ORA$GRANTS\" WHERE GRANTEE = @p0", user);
      }
      c.Instance.DeleteSchemaFile(user);
    }

    private static void CreateRole(OracleConnection c, List<Token> t)
    {
      Require(c, "CREATE ROLE");
      var role = Name(t[2]);
      using (var system = c.Instance.OpenFile(Instance.System))
      {
        if (role == Instance.System || Instance.IsRole(system, role) || Scalar(system, "SELECT NAME FROM \"ORA$USERS\" WHERE NAME = @p0", role) != null)
        {
          throw Error(1921, "role name '" + role + "' conflicts with another user or role name");
        }
        Run(system, "INSERT INTO \"ORA$ROLES\" VALUES (@p0)", role);
      }
    }

    private static void Grant(OracleConnection c, List<Token> t)
    {
      Require(c, "GRANT ANY PRIVILEGE");
      var to = t.FindIndex(x => x.Kind == 'w' && x.Raw.ToUpperInvariant() == "TO");
      if (to < 0)
      {
        throw Error(905, "missing keyword");
      }
      if (t.Take(to).Any(x => x.Kind == 'w' && x.Raw.ToUpperInvariant() == "ON"))
      {
        return; // object privileges: each schema is its own user's only
      }
      var with = t.FindIndex(to, x => x.Kind == 'w' && x.Raw.ToUpperInvariant() == "WITH");
      var privileges = Names(t, 1, to);
      using (var system = c.Instance.OpenFile(Instance.System))
      {
        foreach (var grantee in Names(t, to + 1, with < 0 ? t.Count : with))
        {
          if (!Instance.IsRole(system, grantee) && Scalar(system, "SELECT NAME FROM \"ORA$USERS\" WHERE NAME = @p0", grantee) == null)
          {
            throw Error(1917, "user or role '" + grantee + "' does not exist");
          }
          foreach (var privilege in privileges)
          {
            if (!privilege.Contains(" ") && !Instance.IsRole(system, privilege))
            {
              throw Error(1919, "role '" + privilege + "' does not exist");
            }
            Run(system, "INSERT OR IGNORE INTO \"ORA$GRANTS\" VALUES (@p0, @p1)", grantee, privilege);
          }
        }
      }
    }

    private static void KillSession(OracleConnection c, List<Token> t)
    {
      Require(c, "ALTER SYSTEM");
      int sid = 0, serial = 0;
      var ids = t.Count > 4 && t[4].Kind == 's' ? t[4].Raw.Trim('\'').Split(',') : new string[0];
      if (Upper(t, 2) != "KILL" || Upper(t, 3) != "SESSION" || ids.Length < 2 || !int.TryParse(ids[0].Trim(), out sid) || !int.TryParse(ids[1].Trim(), out serial))
      {
        throw Error(26, "missing or invalid session ID");
      }
      c.Instance.Kill(sid, serial);
    }

    private static void CreateSequence(OracleConnection c, List<Token> t)
    {
      Require(c, "CREATE SEQUENCE");
      var name = Name(t[2]);
      long start = 1, step = 1;
      for (int i = 3; i < t.Count - 2; i++)
      {
        if (Upper(t, i) == "START" && Upper(t, i + 1) == "WITH")
        {
          start = Number(t, i + 2);
        }
        if (Upper(t, i) == "INCREMENT" && Upper(t, i + 1) == "BY")
        {
          step = Number(t, i + 2);
        }
      }
      Run(c.Db, Sequences);
      if (Exists(c.Db, name) || Scalar(c.Db, "SELECT NAME FROM \"ORA$SEQUENCES\" WHERE NAME = @p0", name) != null)
      {
        throw Error(955, "name is already used by an existing object");
      }
      Run(c.Db, "INSERT INTO \"ORA$SEQUENCES\" VALUES (@p0, @p1, @p2)", name, start, step);
    }

    private static void DropSequence(OracleConnection c, List<Token> t)
    {
      Run(c.Db, Sequences);
      if (Run(c.Db, "DELETE FROM \"ORA$SEQUENCES\" WHERE NAME = @p0", Name(t[2])) == 0)
      {
        throw Error(2289, "sequence does not exist");
      }
    }

    private static long NextValue(OracleConnection c, string sequence)
    {
      var next = Convert.ToInt64(Scalar(c.Db, "SELECT NEXT FROM \"ORA$SEQUENCES\" WHERE NAME = @p0", sequence));
      Run(c.Db, "UPDATE \"ORA$SEQUENCES\" SET NEXT = NEXT + STEP WHERE NAME = @p0", sequence);
      return next;
    }

    /// <summary>CREATE TRIGGER t BEFORE INSERT ON x FOR EACH ROW BEGIN (SELECT s.NEXTVAL INTO :new.c FROM dual; | :new.c := s.NEXTVAL;) END;
    /// A body that doesn't compile leaves the trigger invalid and is reported through InfoMessage (ORA-24344), as Oracle does.</summary>
    private static void CreateTrigger(OracleConnection c, List<Token> t, int at, bool replace)
    {
      Require(c, "CREATE TRIGGER");
      var name = Name(t[at]);
      if (Upper(t, at + 1) != "BEFORE" || Upper(t, at + 2) != "INSERT" || Upper(t, at + 3) != "ON" || t.Count < at + 5)
      {
        throw Error(4079, "invalid trigger specification");
      }
      var table = Name(t[at + 4]);
      if (!Exists(c.Db, table))
      {
        throw Error(942, "table or view does not exist");
      }
      var begin = t.FindIndex(at, x => x.Kind == 'w' && x.Raw.ToUpperInvariant() == "BEGIN");
      var end = t.FindLastIndex(x => x.Kind == 'w' && x.Raw.ToUpperInvariant() == "END");
      var body = begin < 0 || end < begin ? string.Empty : string.Join(" ", t.Skip(begin + 1).Take(end - begin - 1).Select(x => x.Kind == 'w' || x.Kind == 'b' ? x.Raw.ToUpperInvariant() : x.Raw));
      var match = triggerBodies.Select(r => r.Match(body)).FirstOrDefault(m => m.Success);
      string column = null, sequence = null;
      if (match != null)
      {
        column = Unquote(match.Groups["col"].Value);
        sequence = Unquote(match.Groups["seq"].Value);
      }
      Run(c.Db, Sequences);
      Run(c.Db, Triggers);
      var valid = match != null && Upper(t, at + 5) == "FOR" && Upper(t, at + 6) == "EACH" && Upper(t, at + 7) == "ROW" &&
                  Scalar(c.Db, "SELECT NAME FROM \"ORA$SEQUENCES\" WHERE NAME = @p0", sequence) != null &&
                  Column(c.Db, "SELECT name FROM pragma_table_info(@p0)", table).Contains(column);
      if (!replace && Scalar(c.Db, "SELECT NAME FROM \"ORA$TRIGGERS\" WHERE NAME = @p0", name) != null)
      {
        throw Error(4081, "trigger '" + name + "' already exists");
      }
      Run(c.Db, "INSERT OR REPLACE INTO \"ORA$TRIGGERS\" VALUES (@p0, @p1, @p2, @p3, @p4)", name, table, column, sequence, valid ? "VALID" : "INVALID");
      if (!valid)
      {
        c.Warn(24344, "success with compilation error");
      }
    }

    /// <summary>Fills the columns that BEFORE INSERT triggers set, in INSERT INTO t [(columns)] VALUES (values).</summary>
    private static void ApplyTriggers(OracleConnection c, List<Token> t)
    {
      if (Upper(t, 1) != "INTO" || t.Count < 4 || !Exists(c.Db, "ORA$TRIGGERS"))
      {
        return;
      }
      var table = Name(t[2]);
      var triggers = Rows(c.Db, "SELECT NAME, COLUMN_NAME, SEQUENCE_NAME, STATUS FROM \"ORA$TRIGGERS\" WHERE TABLE_NAME = @p0", table);
      var i = 3;
      Token columnsEnd = null, valuesEnd;
      var columns = t[i].Raw == "(" ? Segments(t, ref i, out columnsEnd) : null;
      if (triggers.Count == 0 || Upper(t, i) != "VALUES" || i + 1 >= t.Count || t[i + 1].Raw != "(")
      {
        return;
      }
      i++;
      var values = Segments(t, ref i, out valuesEnd);
      foreach (var trigger in triggers)
      {
        if ((string)trigger[3] != "VALID")
        {
          throw Error(4098, "trigger '" + c.Session.User + "." + trigger[0] + "' is invalid and failed re-validation");
        }
        var column = (string)trigger[1];
        var value = NextValue(c, (string)trigger[2]).ToString(CultureInfo.InvariantCulture);
        var index = columns != null ? columns.FindIndex(s => s.Count == 1 && Name(s[0]) == column) : Column(c.Db, "SELECT name FROM pragma_table_info(@p0)", table).IndexOf(column);
        if (index >= 0 && index < values.Count)
        {
          values[index].ForEach(x => x.Text = string.Empty);
          values[index][0].Text = value;
        }
        else if (columns != null)
        {
          columnsEnd.Text = ", \"" + column + "\"" + (columnsEnd.Text ?? ")");
          valuesEnd.Text = ", " + value + (valuesEnd.Text ?? ")");
        }
      }
    }

    /// <summary>The comma-separated parts between t[i] = "(" and its ")"; leaves i after the ")".</summary>
    private static List<List<Token>> Segments(List<Token> t, ref int i, out Token close)
    {
      var result = new List<List<Token>> { new List<Token>() };
      var depth = 0;
      for (i++; i < t.Count; i++)
      {
        var raw = t[i].Raw;
        if (raw == ")" && depth == 0)
        {
          close = t[i++];
          return result;
        }
        depth += raw == "(" ? 1 : raw == ")" ? -1 : 0;
        if (raw == "," && depth == 0)
        {
          result.Add(new List<Token>());
        }
        else
        {
          result[result.Count - 1].Add(t[i]);
        }
      }
      throw Error(907, "missing right parenthesis");
    }

    private static List<string> Names(List<Token> t, int from, int to)
    {
      var result = new List<string> { string.Empty };
      for (int i = from; i < to; i++)
      {
        if (t[i].Raw == ",")
        {
          result.Add(string.Empty);
        }
        else
        {
          result[result.Count - 1] = (result[result.Count - 1] + " " + Name(t[i])).Trim();
        }
      }
      return result;
    }

    private static long Number(List<Token> t, int i)
    {
      return t[i].Raw == "-" ? -long.Parse(t[i + 1].Raw) : long.Parse(t[i].Raw);
    }

    private static string Upper(List<Token> t, int i)
    {
      return i >= 0 && i < t.Count && t[i].Kind == 'w' ? t[i].Raw.ToUpperInvariant() : null;
    }

    private static string Name(Token token)
    {
      return token.Kind == 'q' ? Unquote(token.Raw) : token.Raw.ToUpperInvariant();
    }

    private static string Unquote(string name)
    {
      return name.StartsWith("\"") ? name.Trim('"') : name;
    }

    private static bool Exists(SQLiteConnection db, string name)
    {
      return Scalar(db, "SELECT name FROM sqlite_master WHERE name = @p0", name) != null;
    }

    private static List<Token> Tokenize(string sql)
    {
      var list = new List<Token>();
      int i = 0, n = sql.Length;
      Func<int, bool> word = k => k < n && (char.IsLetterOrDigit(sql[k]) || sql[k] == '_' || sql[k] == '$' || sql[k] == '#');
      while (i < n)
      {
        char ch = sql[i], kind;
        int start = i;
        if (char.IsWhiteSpace(ch))
        {
          i++;
          continue;
        }
        if (ch == '-' && i + 1 < n && sql[i + 1] == '-')
        {
          i = sql.IndexOf('\n', i) < 0 ? n : sql.IndexOf('\n', i);
          continue;
        }
        if (ch == '/' && i + 1 < n && sql[i + 1] == '*')
        {
          i = sql.IndexOf("*/", i + 2, StringComparison.Ordinal) < 0 ? n : sql.IndexOf("*/", i + 2, StringComparison.Ordinal) + 2;
          continue;
        }
        if (ch == '\'' || ch == '"')
        {
          kind = ch == '\'' ? 's' : 'q';
          for (i++; i < n; i++)
          {
            if (sql[i] == ch)
            {
              if (ch != '\'' || i + 1 >= n || sql[i + 1] != '\'')
              {
                break;
              }
              i++;
            }
          }
          i++;
        }
        else if (ch == ':' && word(i + 1))
        {
          kind = 'b';
          for (i++; word(i); i++)
          {
          }
        }
        else if (char.IsLetter(ch) || ch == '_')
        {
          kind = 'w';
          while (word(i))
          {
            i++;
          }
        }
        else if (char.IsDigit(ch) || (ch == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
        {
          kind = 'n';
          while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.'))
          {
            i++;
          }
        }
        else
        {
          kind = 'p';
          i += i + 1 < n && pairs.Contains(sql.Substring(i, 2)) ? 2 : 1;
        }
        list.Add(new Token { Start = start, Raw = sql.Substring(start, Math.Min(i, n) - start), Kind = kind });
      }
      return list;
    }

    private static string Rebuild(string sql, List<Token> t)
    {
      var result = new StringBuilder();
      var position = 0;
      foreach (var token in t)
      {
        result.Append(sql, position, token.Start - position).Append(token.Text ?? token.Raw);
        position = token.Start + token.Raw.Length;
      }
      return result.Append(sql, position, sql.Length - position).ToString();
    }

    private static SQLiteCommand Command(SQLiteConnection db, string sql, object[] values)
    {
      var command = db.CreateCommand();
      command.CommandText = sql;
      for (int i = 0; i < values.Length; i++)
      {
        command.Parameters.AddWithValue("@p" + i, values[i]);
      }
      return command;
    }

    internal static int Run(SQLiteConnection db, string sql, params object[] values)
    {
      using (var command = Command(db, sql, values))
      {
        return command.ExecuteNonQuery();
      }
    }

    internal static object Scalar(SQLiteConnection db, string sql, params object[] values)
    {
      using (var command = Command(db, sql, values))
      {
        var value = command.ExecuteScalar();
        return value is DBNull ? null : value;
      }
    }

    internal static List<object[]> Rows(SQLiteConnection db, string sql, params object[] values)
    {
      var result = new List<object[]>();
      using (var command = Command(db, sql, values))
      using (var reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          var row = new object[reader.FieldCount];
          reader.GetValues(row);
          result.Add(row);
        }
      }
      return result;
    }

    internal static List<string> Column(SQLiteConnection db, string sql, params object[] values)
    {
      return Rows(db, sql, values).Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)).ToList();
    }
  }
}
