/*
 * Tests the migrate tool's Oracle provider end to end. SQLite sources built by SqliteMigrateTests
 * are copied into an Oracle schema and then back into a new SQLite file, and the table dumps of
 * the two files are compared. Each schema is kept in a SQLite file named after the instance and
 * the upper-cased user, so Scalar can read stored values directly. All tests share one random
 * instance name per process, and each test uses its own user so their schemas don't collide. The
 * other tests cover a locked target, the oraversion option when no client key is registered, a
 * script that compiles with errors, and option parsing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Sitecore.Data.Provider.Oracle;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Utility;
using Xunit;

// MigrateRun swaps Console.Out, and the runs share the registry's packet size: the migrate runs of all classes go one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sitecore.DALSALIA.Tests
{
  /// <summary>migrate to and from the Oracle stand-in (stubs/Oracle.DataAccess), found through the registry key its install.sh writes.</summary>
  public class OracleMigrateTests
  {
    /// <summary>
    /// Computed once per process, so every test in the class targets the same instance, while
    /// separate runs get new schema files.
    /// </summary>
    private static readonly string Instance = "i4-" + Guid.NewGuid().ToString("N").Substring(0, 8);

    private static string Connection(string user)
    {
      // The password is derived from the user name, so the same string can both create a schema
      // and reconnect to it later. The "Database created/finalized" checks match this exact text.
      return "Data Source=" + Instance + ";User Id=" + user + ";Password=Pwd" + user;
    }

    /// <summary>The stand-in's file of a schema.</summary>
    private static string OracleFile(string user)
    {
      // For example, user cmsuser in instance i4-1a2b3c4d maps to <root>/i4-1a2b3c4d/CMSUSER.db.
      return Path.Combine(Environment.GetEnvironmentVariable("ORACLE_DATA_ROOT") ?? "/tmp/backend-oracle", Instance, user.ToUpperInvariant() + ".db");
    }

    private static object Scalar(string file, string sql)
    {
      using (var connection = new SQLiteConnection("Data Source=" + file))
      {
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        // ExecuteScalar returns the first column of the first row, or null when there is no row.
        // The connection is disposed as soon as the value is read.
        return command.ExecuteScalar();
      }
    }

    [Theory]
    [InlineData("CMS", "cmsuser", "Items,SharedFields,UnversionedFields,VersionedFields,Tasks,PublishQueue")]
    [InlineData("Security", "secuser", "aspnet_Applications,aspnet_Users,aspnet_Membership,RolesInRoles")]
    public void CopiesIntoOracleAndBack(string type, string user, string tables)
    {
      var source = type == "CMS" ? SqliteMigrateTests.CmsSource() : SqliteMigrateTests.SecuritySource();
      if (type == "CMS")
      {
        // CmsSource leaves PublishQueue empty. One row is added here so that the "records count:
        // 1" check below also holds for this table.
        MigrateRun.Execute(source, "INSERT INTO PublishQueue VALUES (@p0,@p1,'en',1,'Publish',@p2,1)", Guid.NewGuid(), Guid.NewGuid(), DateTime.Now);
      }
      string output;
      // Run returns the tool's exit code and its console text. Passing the output as the assertion
      // message shows the tool's log when a run fails.
      Assert.True(MigrateRun.Run(out output, "sqlite:Data Source=" + source, "oracle:" + Connection(user), "tablespace=users", "systempassword=Manager") == 0, output);
      Assert.Contains("Database created: " + Connection(user), output);
      Assert.Contains("Database finalized: " + Connection(user), output);

      // The rows as the Oracle schema keeps them: GUIDs as the hex of their bytes, the empty application name replaced.
      if (type == "CMS")
      {
        // Guid.ToByteArray stores the first three groups little-endian. The expected hex therefore
        // follows the byte order, not the GUID's display string.
        var id = ((Guid)Scalar(source, "SELECT ID FROM Items")).ToByteArray();
        Assert.Equal(BitConverter.ToString(id).Replace("-", string.Empty), Scalar(OracleFile(user), "SELECT \"ID\" FROM \"Items\""));
      }
      else
      {
        // The source row's ApplicationName is the empty string, and the schema holds this fixed
        // value in its place. The round trip below has to turn it back into an empty string for
        // the dumps to match.
        Assert.Equal("1C3E8077ADB940168F06F27ED5695F3B", Scalar(OracleFile(user), "SELECT \"ApplicationName\" FROM \"RolesInRoles\""));
      }

      var back = MigrateRun.TempFile("back.db");
      // oraversion names the client version for an Oracle source.
      // OracleSourceWithoutRegisteredClientNeedsOraversion shows a run without it failing when the
      // client's key is absent.
      Assert.True(MigrateRun.Run(out output, "oracle:" + Connection(user), "sqlite:Data Source=" + back, "oraversion=2.112.1.0") == 0, output);
      foreach (var table in tables.Split(','))
      {
        Assert.Contains("Copying table: " + table + ", records count: 1", output);
        // DumpSqlite renders the whole table, so equal dumps mean every column survived both
        // conversions, including the GUID and empty-string cases checked above.
        Assert.Equal(MigrateRun.DumpSqlite(source, table), MigrateRun.DumpSqlite(back, table));
      }
    }

    [Fact]
    public void TargetUserStillConnectedIsReportedLocked()
    {
      string output;
      var source = "sqlite:Data Source=" + SqliteMigrateTests.SecuritySource();
      // This first run only creates the lockeduser schema. The second run, made while a session
      // holds the schema open, has to exit with 1.
      Assert.True(MigrateRun.Run(out output, source, "oracle:" + Connection("lockeduser"), "tablespace=users") == 0, output);
      // An empty options dictionary is enough to open a plain session. The using block keeps it
      // open only for the second run.
      using (var session = new OracleApiManager(new Dictionary<string, string>()).CreateConnection(Connection("lockeduser")))
      {
        session.Open();
        Assert.Equal(1, MigrateRun.Run(out output, source, "oracle:" + Connection("lockeduser"), "tablespace=users"));
        Assert.Contains("locked by another process", output);
      }
    }

    [Theory]
    [InlineData("", 1, "No usable versions of ODP.NET were found.")]
    [InlineData("oraversion=2.112.1.0", 0, "Copied table: RolesInRoles")]
    public void OracleSourceWithoutRegisteredClientNeedsOraversion(string option, int exitCode, string expected)
    {
      string output;
      var source = "sqlite:Data Source=" + SqliteMigrateTests.SecuritySource();
      // The sourceuser schema is created in-process, where the registry still has the client's
      // key, before the child process reads from it.
      Assert.True(MigrateRun.Run(out output, source, "oracle:" + Connection("sourceuser"), "tablespace=users") == 0, output);

      // A registry without the client's key, in a process of its own (Mono reads the registry's place once).
      var migrate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "migrate.exe");
      // The child runs migrate.exe with the schema as its source. option is either empty or the
      // oraversion setting from the InlineData.
      var start = new System.Diagnostics.ProcessStartInfo("mono", string.Format("\"{0}\" \"oracle:{1}\" \"sqlite:Data Source={2}\" {3}", migrate, Connection("sourceuser"), MigrateRun.TempFile("back.db"), option))
      {
        UseShellExecute = false,
        RedirectStandardOutput = true
      };
      // This points the child at the registry folder beside the temp files, which is why Mono has
      // to run in a separate process.
      start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.GetDirectoryName(MigrateRun.TempFile("registry"));
      using (var process = System.Diagnostics.Process.Start(start))
      {
        // All output is read before WaitForExit, so a full output pipe cannot block the child.
        output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == exitCode, output);
        Assert.Contains(expected, output);
      }
    }

    [Fact]
    public void ScriptStepThatCompilesWithErrorsFails()
    {
      // Init(true, ...) creates the Security tables first, so RolesInRoles exists. The test
      // expects this trigger, which reads NO_SEQ, to compile with errors.
      var provider = new OracleProvider(Connection("triggeruser"), new Dictionary<string, string> { { "tablespace", "users" }, { "oraversion", "2.112.1.0" } });
      provider.Init(true, DatabaseType.Security);
      var error = Assert.ThrowsAny<Exception>(() => provider.ExecuteScript(
        "CREATE OR REPLACE TRIGGER \"TRG_RolesInRoles\" BEFORE INSERT ON \"RolesInRoles\" FOR EACH ROW\nBEGIN\n  SELECT \"NO_SEQ\".NEXTVAL INTO :new.\"Id\" FROM dual;\nEND;",
        new InitDatabaseScriptAttribute("test.sql")));
      // ORA-24344 is Oracle's "success with compilation error" code. The provider wraps the
      // driver's error, so the code is looked for in the inner exception's message.
      Assert.Contains("ORA-24344", error.InnerException.Message);
    }

    [Fact]
    public void OptionValuesKeepTheirCase()
    {
      // The 2 skips the two positional arguments. Of the rest, only the key=value entry ends up in
      // the result, and its value has to keep its capitals.
      var parameters = CommandLineUtil.ParseParameters(new[] { "a", "b", "SystemPassword=Manager", "verbose" }, 2);
      Assert.Equal("Manager", Assert.Single(parameters).Value);
    }
  }
}
