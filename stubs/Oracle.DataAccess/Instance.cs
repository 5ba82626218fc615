// Stands in for an Oracle database instance (see OracleConnection.cs): the folder of a Data Source, its users (SYSTEM.db),
// the privileges they get from grants and the predefined roles, and the sessions this process has open on it.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Oracle.DataAccess.Client
{
  internal sealed class Session
  {
    public int Sid;
    public int Serial;
    public string User;
    public bool Killed;
    public HashSet<string> Privileges;
  }

  internal sealed class Instance
  {
    public const string System = "SYSTEM";

    private static readonly Dictionary<string, Instance> instances = new Dictionary<string, Instance>();

    private static readonly Dictionary<string, string[]> roles = new Dictionary<string, string[]>
    {
      { "CONNECT", new[] { "CREATE SESSION" } },
      { "RESOURCE", new[] { "CREATE TABLE", "CREATE SEQUENCE", "CREATE TRIGGER", "CREATE PROCEDURE", "CREATE TYPE" } },
      { "DBA", new[] { "*" } }
    };

    public static readonly string[] Tablespaces = { "SYSTEM", "SYSAUX", "USERS", "TEMP" };

    private readonly List<Session> sessions = new List<Session>();
    private int lastSid;
    private int lastSerial;

    private Instance(string folder)
    {
      this.Folder = folder;
      Directory.CreateDirectory(folder);
      using (var db = this.OpenFile(System))
      {
        Statement.Run(db, "CREATE TABLE IF NOT EXISTS \"ORA$USERS\" (NAME TEXT PRIMARY KEY, PASSWORD TEXT, TABLESPACE TEXT);" +
                          "CREATE TABLE IF NOT EXISTS \"ORA$ROLES\" (NAME TEXT PRIMARY KEY);" +
                          "CREATE TABLE IF NOT EXISTS \"ORA$GRANTS\" (GRANTEE TEXT, PRIVILEGE TEXT, PRIMARY KEY (GRANTEE, PRIVILEGE))");
      }
    }

    public string Folder { get; private set; }

    public static Instance Get(string dataSource)
    {
      var root = Environment.GetEnvironmentVariable("ORACLE_DATA_ROOT");
      var folder = Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(root) ? "/tmp/backend-oracle" : root, string.Concat(dataSource.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_'))));
      lock (instances)
      {
        Instance instance;
        if (!instances.TryGetValue(folder, out instance) || !Directory.Exists(folder))
        {
          instances[folder] = instance = new Instance(folder);
        }
        return instance;
      }
    }

    public string SchemaFile(string user)
    {
      return Path.Combine(this.Folder, user + ".db");
    }

    public void DeleteSchemaFile(string user)
    {
      foreach (var suffix in new[] { string.Empty, "-wal", "-shm" })
      {
        File.Delete(this.SchemaFile(user) + suffix);
      }
    }

    public SQLiteConnection OpenFile(string user)
    {
      var connection = new SQLiteConnection("Data Source=" + this.SchemaFile(user) + ";Default Timeout=30");
      connection.Open();
      // Foreign keys checked, and "x" only ever a name, as in Oracle.
      connection.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_ENABLE_FKEY, true);
      connection.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_DQS_DML, false);
      connection.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_DQS_DDL, false);
      // Readers don't block writers, as in Oracle.
      Statement.Run(connection, "PRAGMA journal_mode=WAL");
      return connection;
    }

    /// <summary>Opens a schema for a logged-on session, with the dictionary views Oracle offers in it.</summary>
    public SQLiteConnection OpenSchema(string user)
    {
      var db = this.OpenFile(user);
      Statement.Run(db, "CREATE TEMP VIEW USER_TABLES AS SELECT name AS TABLE_NAME FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'ORA$%' AND name NOT LIKE 'sqlite%';" +
                        "CREATE TEMP VIEW USER_MVIEWS AS SELECT NULL AS MVIEW_NAME WHERE 0;" +
                        "CREATE TEMP VIEW DUAL AS SELECT 'X' AS DUMMY" +
                        (user == System ? ";CREATE TEMP TABLE \"V$SESSION\" (SID NUMBER, \"SERIAL#\" NUMBER, USERNAME VARCHAR2(128), STATUS VARCHAR2(8))" : string.Empty));
      return db;
    }

    public Session Logon(string user, string password)
    {
      var session = new Session { User = user, Privileges = new HashSet<string> { "*" } };
      if (user != System)
      {
        using (var db = this.OpenFile(System))
        {
          if (!string.Equals(Statement.Scalar(db, "SELECT PASSWORD FROM \"ORA$USERS\" WHERE NAME = @p0", user) as string, password, StringComparison.Ordinal))
          {
            throw Statement.Error(1017, "invalid username/password; logon denied");
          }
          session.Privileges = Privileges(db, user);
        }
        if (!HasPrivilege(session, "CREATE SESSION"))
        {
          throw Statement.Error(1045, "user " + user + " lacks CREATE SESSION privilege; logon denied");
        }
      }
      lock (this.sessions)
      {
        session.Sid = ++this.lastSid;
        session.Serial = ++this.lastSerial;
        this.sessions.Add(session);
      }
      return session;
    }

    public void Logoff(Session session)
    {
      lock (this.sessions)
      {
        this.sessions.Remove(session);
      }
    }

    public Session[] Sessions
    {
      get
      {
        lock (this.sessions)
        {
          return this.sessions.ToArray();
        }
      }
    }

    public void Kill(int sid, int serial)
    {
      lock (this.sessions)
      {
        var session = this.sessions.FirstOrDefault(s => s.Sid == sid && s.Serial == serial);
        if (session == null)
        {
          throw Statement.Error(30, "User session ID does not exist.");
        }
        session.Killed = true;
        this.sessions.Remove(session);
      }
    }

    public static bool HasPrivilege(Session session, string privilege)
    {
      return session.Privileges.Contains("*") || session.Privileges.Contains(privilege);
    }

    public static bool IsRole(SQLiteConnection system, string name)
    {
      return roles.ContainsKey(name) || Statement.Scalar(system, "SELECT NAME FROM \"ORA$ROLES\" WHERE NAME = @p0", name) != null;
    }

    /// <summary>The system privileges a user holds directly and through its roles.</summary>
    private static HashSet<string> Privileges(SQLiteConnection system, string grantee)
    {
      var result = new HashSet<string>();
      var pending = new Queue<string>(new[] { grantee });
      var seen = new HashSet<string>();
      while (pending.Count > 0)
      {
        var name = pending.Dequeue();
        if (!seen.Add(name))
        {
          continue;
        }
        string[] builtin;
        if (roles.TryGetValue(name, out builtin))
        {
          result.UnionWith(builtin);
        }
        foreach (var privilege in Statement.Column(system, "SELECT PRIVILEGE FROM \"ORA$GRANTS\" WHERE GRANTEE = @p0", name))
        {
          if (IsRole(system, privilege))
          {
            pending.Enqueue(privilege);
          }
          else
          {
            result.Add(privilege);
          }
        }
      }
      return result;
    }
  }
}
