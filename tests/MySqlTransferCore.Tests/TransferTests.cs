/*
 * Integration tests that drive the MySQL transfer tool, both through its Migrator and through its
 * window, from a SQL Server source into MariaDB. Sources writes seven SQLite files with one row
 * per table for the source server to read. Dialogs runs each UI action on an STA thread and closes
 * every message box it raises, returning their texts. MySql reads the results back with scalar
 * queries. Each test writes under its own schema prefix, and three tests share the single run held
 * in WindowTransfer, so its seed data serves all of their checks.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Tests;
using Xunit;

namespace MySqlTransferCore.Tests
{
  /// <summary>The transfer jobs against the SQL Server stand-in (SQLSERVER_HOST/SQLSERVER_PORT) and MariaDB (MYSQL_HOST/MYSQL_PORT/MYSQL_USER/MYSQL_PASSWORD); needs an X display.</summary>
  public class TransferTests
  {
    /// <summary>
    /// Falls back to the default only when the variable is unset; a variable that is set is used as
    /// it is.
    /// </summary>
    static string Env(string name, string value) { return Environment.GetEnvironmentVariable(name) ?? value; }
    /// <summary>
    /// The ";port=" part lets this value follow "server=" in a MySQL connection string. It is also
    /// passed unchanged as a DBInfo ServerName.
    /// </summary>
    static readonly string MySqlServer = Env("MYSQL_HOST", "127.0.0.1") + ";port=" + Env("MYSQL_PORT", "3307");
    static readonly string MySqlUser = Env("MYSQL_USER", "backend"), MySqlPassword = Env("MYSQL_PASSWORD", "backend");
    /// <summary>
    /// Uses the "host,port" form that SQL Server data sources take.
    /// </summary>
    static readonly string SqlServer = Env("SQLSERVER_HOST", "127.0.0.1") + "," + Env("SQLSERVER_PORT", "14330");
    /// <summary>
    /// Each entry of Scripts.TablesNames is handled as a plain object, and its public field
    /// tableName is read by reflection. The same names are used to seed the rows and to count them
    /// afterwards.
    /// </summary>
    static readonly string[] Tables = Scripts.TablesNames.Cast<object>().Select(t => (string)t.GetType().GetField("tableName").GetValue(t)).ToArray();

    /// <summary>Runs the action on a UI thread, closing each message box it shows; returns their texts.</summary>
    static List<string> Dialogs(Action action)
    {
      // Only the UI thread adds to texts, because the Forms timer ticks on the thread that created
      // it. The list is read only after Join, so it needs no lock.
      var texts = new List<string>();
      // Carries an exception out of the worker thread so it can be rethrown on the test thread; an
      // exception left unhandled on a thread would end the process.
      Exception error = null;
      var thread = new Thread(() =>
      {
        // A Forms timer fires only while this thread pumps messages, which a modal message box
        // does. So while a box is open, a tick comes every 100 ms and closes it.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate
        {
          // Message boxes are recognised by the form type name "MessageBoxForm". ToList takes a
          // snapshot because closing a box changes OpenForms during the loop.
          foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
          {
            // Reads the shown text through reflection from the non-public instance field
            // msgbox_text. If that field is absent, GetField returns null and the call throws.
            texts.Add((string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
            // Closing the box makes the modal call return, so the action can go on.
            box.Close();
          }
        };
        timer.Start();
        try { action(); } catch (Exception e) { error = e; }
        timer.Stop();
      });
      // Windows Forms controls and message boxes need a single-threaded apartment.
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      thread.Join();
      // The exception is wrapped so that the original one and its stack trace are kept as
      // InnerException.
      if (error != null) throw new Exception("UI thread failed", error);
      return texts;
    }

    /// <summary>
    /// Builds a DBInfo control whose Migration property the callers read. The last test shows that
    /// Migration is null unless both ServerName and UserName are non-empty.
    /// </summary>
    static DBInfo Info(string server, string user, string password, string prefix, string postfix)
    {
      return new DBInfo { ServerName = server, UserName = user, Password = password, Prefix = prefix, Postfix = postfix };
    }

    /// <summary>A Migrator set up as the window sets it up, from two DBInfo controls.</summary>
    static Migrator NewMigrator(string sources, string prefix)
    {
      // With prefix dir and postfix ".db", the source databases resolve to the files that Sources
      // wrote. The destination has an empty postfix, so its schemas are named prefix plus
      // database, for example i8_t1_web. Every caller runs this inside Dialogs because DBInfo is a
      // control.
      var migrator = new Migrator();
      migrator.SourceServer = Info(SqlServer, "sa", "sa", sources, ".db").Migration;
      migrator.DestinationServer = Info(MySqlServer, MySqlUser, MySqlPassword, prefix, "").Migration;
      return migrator;
    }

    static object MySql(string sql)
    {
      // The connection names no database, so every query must qualify its schema. ExecuteScalar
      // returns count(*) as a long, which is why the tests compare against 1L and 0L.
      using (var connection = new MySqlConnection("server=" + MySqlServer + ";uid=" + MySqlUser + ";password=" + MySqlPassword))
      {
        connection.Open();
        return new MySqlCommand(sql, connection).ExecuteScalar();
      }
    }

    /// <summary>Adds a row to a SQLite table, a value per declared column type.</summary>
    static void AddRow(string file, string table, string text)
    {
      using (var connection = new SQLiteConnection("Data Source=" + file))
      {
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = "PRAGMA table_info([" + table + "])";
        var types = new List<string>();
        using (var reader = command.ExecuteReader())
          while (reader.Read()) types.Add(((string)reader["type"]).ToLower());
        command.CommandText = "INSERT INTO [" + table + "] VALUES (" + string.Join(",", types.Select((t, i) => "@p" + i)) + ")";
        for (int i = 0; i < types.Count; i++)
        {
          // Each uniqueidentifier gets a new GUID, each datetime gets the fixed value that the
          // first test reads back, and int or bit gets 1. A column of any other type gets the
          // text.
          object value = types[i] == "uniqueidentifier" ? (object)Guid.NewGuid() : types[i] == "datetime" ? (object)new DateTime(2020, 1, 2, 3, 4, 5) : types[i] == "int" || types[i] == "bit" ? (object)1 : text;
          command.Parameters.AddWithValue("@p" + i, value);
        }
        command.ExecuteNonQuery();
      }
    }

    /// <summary>Seven source files &lt;prefix&gt;&lt;db&gt;.db (names unique to the run, as the stand-in attaches by name), one row in each table the copy reads.</summary>
    static string Sources()
    {
      // TempFile makes a new folder each time. Its path plus a GUID and an underscore forms a file
      // prefix that is unique to the run, such as <folder>/<guid>_web.db.
      var dir = Path.GetDirectoryName(MigrateRun.TempFile("x")) + "/" + Guid.NewGuid().ToString("N") + "_";
      foreach (string db in Scripts.DBNames)
      {
        new SQLiteProvider("Data Source=" + dir + db + ".db").Init(true, DatabaseType.CMS);
        // history gets no row in recyclebin or security, which matches the zero counts that the
        // first test expects. The text holds a quote and a backslash, so the copy has to escape
        // both.
        foreach (var table in Tables.Where(t => t != "history" || (db != "recyclebin" && db != "security")))
          AddRow(dir + db + ".db", table, "it's C:\\" + db);
      }
      return dir;
    }

    [Fact]
    public void TransferCopiesEveryRowThenAddsTriggersAndUser()
    {
      var dir = Sources();
      Migrator migrator = null;
      var dialogs = Dialogs(() =>
      {
        migrator = NewMigrator(dir, "i8_t1_");
        // MoveData and the user creation run only when schema creation returns true.
        if (migrator.CreateDestinationDBSchema())
        {
          // Passes false; the next test passes true and finds the scripts written under Scripts in
          // the working directory.
          migrator.MoveData(false);
          migrator.CreateSitecoreUser("i8_cms", "secret");
        }
      });
      // An empty list means no message box was shown at all, whether an error or a notice.
      Assert.Empty(dialogs);
      Assert.False(migrator.HasErrors);
      foreach (string db in Scripts.DBNames)
        foreach (var table in Tables)
          Assert.Equal(table == "history" && (db == "recyclebin" || db == "security") ? 0L : 1L, MySql("select count(*) from `i8_t1_" + db + "`.`" + table + "`"));
      // The SQLite dump holds one row whose first field is the ID, so this checks that the GUID
      // arrives as the same text.
      Assert.Equal(MigrateRun.DumpSqlite(dir + "web.db", "Items").Split('|')[0], Convert.ToString(MySql("select ID from i8_t1_web.items")));
      // A single concat checks both the escaped quote and backslash and the datetime value.
      Assert.Equal("it's C:\\web|2020-01-02 03:04:05", MySql("select concat(Value, '|', Created) from i8_t1_web.versionedfields"));
      // The underscores are escaped because in LIKE an unescaped "_" matches any character.
      Assert.Equal(77L, MySql("select count(*) from information_schema.triggers where trigger_schema like 'i8\\_t1\\_%'"));
      Assert.Equal(1L, MySql("select count(*) from mysql.db where User = 'i8_cms' and Db = 'i8_t1_web' and Insert_priv = 'Y' and Execute_priv = 'Y'"));
    }

    [Fact]
    public void RebuildTablesSavesTheInsertScriptsAndSplitsLongTables()
    {
      var dir = Sources();
      // Adds three 200000-character rows to core's versionedfields. With the seeded 12-character
      // "it's C:\core" row, this gives the "4|600012" expected below.
      for (int i = 0; i < 3; i++)
        MigrateRun.Execute(dir + "core.db", "INSERT INTO VersionedFields VALUES (@p0,@p1,'en',1,@p2,@p3,@p4,@p4)", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), new string('x', 200000), DateTime.Now);
      var work = Path.GetDirectoryName(MigrateRun.TempFile("x"));
      var old = Environment.CurrentDirectory;
      // The scripts land under the current directory, so the test switches it to a temporary
      // folder and restores it in finally, even when the run fails.
      Environment.CurrentDirectory = work;
      Migrator migrator = null;
      try
      {
        Assert.Empty(Dialogs(() =>
        {
          migrator = NewMigrator(dir, "i8_t2_");
          migrator.CreateDestinationDBSchema();
          migrator.MoveData(true);
        }));
      }
      finally
      {
        Environment.CurrentDirectory = old;
      }
      Assert.Equal("4|600012", MySql("select concat(count(*), '|', sum(length(`Value`))) from i8_t2_core.versionedfields"));
      Assert.Equal(14, Directory.GetFiles(Path.Combine(work, "Scripts"), "core*.sql").Length);
      Assert.Equal(90, Directory.GetFiles(Path.Combine(work, "Scripts")).Length);
      // The script names the plain database core, not the i8_t2_ prefixed schema.
      Assert.StartsWith("insert into `core`.`items` (`ID`", File.ReadAllText(Path.Combine(work, "Scripts", "core1.sql")));
    }

    /// <summary>Fills the window as a user does and clicks Transfer; returns the message boxes it showed.</summary>
    static List<string> TransferThroughWindow(string sources, string prefix, string user)
    {
      // PerformClick runs the transfer synchronously. By the time Close is called, every box the
      // transfer raised has been recorded and closed.
      return Dialogs(() =>
      {
        var form = new MySqlTransferTool.MySqlDataTransferTool();
        form.Show();
        // Find searches nested controls by name. The source password is left empty.
        var source = (DBInfo)form.Controls.Find("dbSource", true)[0];
        var destination = (DBInfo)form.Controls.Find("dbInfoDestination", true)[0];
        source.ServerName = SqlServer;
        source.UserName = "sa";
        source.Prefix = sources;
        source.Postfix = ".db";
        destination.ServerName = MySqlServer;
        destination.UserName = MySqlUser;
        destination.Password = MySqlPassword;
        destination.Prefix = prefix;
        form.Controls.Find("txtUserName", true)[0].Text = user;
        ((Button)form.Controls.Find("btnTransfer", true)[0]).PerformClick();
        form.Close();
      });
    }

    [Theory]
    [InlineData("")]
    [InlineData("i8_cms")]
    public void TransferWindowShowsWhyItStops(string user)
    {
      // With no user name the window stops with a prompt before copying. With a user name the copy
      // fails on the source, because the sources path is a temporary name for which no files are
      // created.
      var copyFails = user != "";
      var prefix = copyFails ? "i8_t3b_" : "i8_t3a_";
      var dialogs = TransferThroughWindow(Path.GetTempPath() + Guid.NewGuid().ToString("N"), prefix, user);
      Assert.DoesNotContain("Data transfer completed!", dialogs);
      if (copyFails)
        Assert.Contains("Unable to open the physical file", Assert.Single(dialogs));
      else
        Assert.Equal(new[] { "Please, enter destination database user name!" }, dialogs);
      // The core schema exists only in the case where copying was attempted.
      Assert.Equal(copyFails ? 1L : 0L, MySql("select count(*) from information_schema.schemata where schema_name = '" + prefix + "core'"));
    }

    /// <summary>One transfer through the window into "i21_", core holding two tasks: Pending/Disabled 1/0 and 0/1, and a NULL
    /// TaskStack; master's one versioned field is longer than an insert script's 500000 characters.</summary>
    static readonly Lazy<List<string>> WindowTransfer = new Lazy<List<string>>(() =>
    {
      // Lazy runs this transfer once, on first use by any of the three tests that follow, and each
      // of them checks its own part of the result.
      var dir = Sources();
      MigrateRun.Execute(dir + "core.db", "UPDATE Tasks SET Pending = 1, Disabled = 0");
      // Duplicates the single task under a new ID with Pending 0 and Disabled 1, leaving one task
      // at 1/0 and one at 0/1.
      MigrateRun.Execute(dir + "core.db", "INSERT INTO Tasks SELECT @p0, NextRun, taskType, Parameters, Recurrence, ItemID, [Database], 0, 1, InstanceName FROM Tasks", Guid.NewGuid());
      MigrateRun.Execute(dir + "core.db", "UPDATE History SET TaskStack = NULL");
      MigrateRun.Execute(dir + "master.db", "UPDATE VersionedFields SET Value = @p0", new string('x', 600000));
      return TransferThroughWindow(dir, "i21_", "i21_cms");
    });

    [Fact]
    public void TransferWindowKeepsTheBitValuesOfTasks()
    {
      Assert.Equal(new[] { "Data transfer completed!" }, WindowTransfer.Value);
      // Ordering by Pending puts the 0/1 task first, so the expected result is "01,10".
      Assert.Equal("01,10", MySql("select group_concat(concat(Pending, Disabled) order by Pending) from i21_core.tasks"));
    }

    [Fact]
    public void TransferWindowKeepsNullsAndAFirstRowLongerThanAScript()
    {
      Assert.Equal(new[] { "Data transfer completed!" }, WindowTransfer.Value);
      Assert.Equal(1L, MySql("select count(*) from i21_core.history where TaskStack is null"));
      Assert.Equal(600000L, Convert.ToInt64(MySql("select length(`Value`) from i21_master.versionedfields")));
      // links still holds its one seeded row, so the copy of master goes on past the long value.
      Assert.Equal(1L, MySql("select count(*) from i21_master.links"));
    }

    [Fact]
    public void TransferWindowCreatesTheProceduresTheMySql5ProviderCallsInEachDatabase()
    {
      Assert.Equal(new[] { "Data transfer completed!" }, WindowTransfer.Value);
      foreach (string db in Scripts.DBNames)
        Assert.Equal("p_deletefield,p_removeproperty,p_setproperty,p_writefield",
          MySql("select group_concat(lower(routine_name) order by lower(routine_name)) from information_schema.routines where routine_schema = 'i21_" + db + "'"));
      // The provider connects to i21_master. SetProperty storing "v" under "k" shows that it works
      // against the routines listed above.
      var provider = new Sitecore.Data.DataProviders.MySql5DataProvider("server=" + MySqlServer + ";uid=" + MySqlUser + ";password=" + MySqlPassword + ";database=i21_master");
      provider.SetProperty("k", "v", new Sitecore.Data.DataProviders.CallContext());
      Assert.Equal("v", MySql("select `Value` from i21_master.properties where `Key` = 'k'"));
    }

    [Theory]
    [InlineData("", "backend", false)]
    [InlineData("127.0.0.1", "", false)]
    [InlineData("127.0.0.1", "backend", true)]
    public void DBInfoGivesAMigrationOnlyWithServerAndUserName(string server, string user, bool given)
    {
      MigrationSeverInfo migration = null;
      // Info runs inside Dialogs because it creates a control. Every case uses an empty password,
      // so only the server and user name decide the outcome.
      Dialogs(() => migration = Info(server, user, "", "i8_", "").Migration);
      Assert.Equal(given, migration != null);
    }
  }
}
