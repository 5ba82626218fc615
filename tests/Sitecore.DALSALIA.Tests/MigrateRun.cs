/*
 * Helpers for the DALSALIA tests. Run invokes the migrate assembly's non-public static Main by
 * reflection and captures its console output and Environment.ExitCode. TempFile, CreateSqlite and
 * Execute build SQLite databases in new temporary folders. Dump and DumpSqlite render a table as
 * sorted text, so that two databases holding the same rows compare equal.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;

namespace Sitecore.DALSALIA.Tests
{
  /// <summary>Runs the `migrate` console as its Main does and builds small SQLite CMS databases.</summary>
  public static class MigrateRun
  {
    private static readonly object running = new object();

    /// <summary>One run at a time: the console's output and exit code are process-wide, and test classes run in parallel.</summary>
    public static int Run(out string output, params string[] args)
    {
      lock (running)
        return RunAlone(out output, args);
    }

    private static int RunAlone(out string output, string[] args)
    {
      // Main is found by name in the loaded "migrate" assembly. An exception thrown inside it
      // reaches the caller wrapped in TargetInvocationException.
      var main = System.Reflection.Assembly.Load("migrate").GetType("Sitecore.DALSALIA.Migrate.Program").GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
      var writer = new StringWriter();
      var old = Console.Out;
      // The code is reset before the run so it doesn't keep an earlier run's value. It is read
      // after the run and reset again so the test process itself doesn't end with that code.
      Environment.ExitCode = 0;
      Console.SetOut(writer);
      try
      {
        main.Invoke(null, new object[] { args });
      }
      finally
      {
        // Restored in finally so a throwing Main doesn't leave later output redirected.
        Console.SetOut(old);
      }
      output = writer.ToString();
      var code = Environment.ExitCode;
      Environment.ExitCode = 0;
      return code;
    }

    public static string TempFile(string name)
    {
      // Each call makes a new folder under dalsalia-tests in the temp path, so fixed names such as
      // "source.db" never collide.
      var dir = Path.Combine(Path.GetTempPath(), "dalsalia-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return Path.Combine(dir, name);
    }

    /// <summary>Creates a SQLite database of the given type from the provider's own scripts.</summary>
    public static string CreateSqlite(DatabaseType type)
    {
      var file = TempFile("source.db");
      new SQLiteProvider("Data Source=" + file).Init(true, type);
      return file;
    }

    public static void Execute(string file, string sql, params object[] values)
    {
      using (var connection = new SQLiteConnection("Data Source=" + file))
      {
        connection.Open();
        using (var command = connection.CreateCommand())
        {
          command.CommandText = sql;
          for (int i = 0; i < values.Length; i++)
          {
            // Values bind to @p0, @p1 and so on, matching their position in the call.
            command.Parameters.AddWithValue("@p" + i, values[i]);
          }
          command.ExecuteNonQuery();
        }
      }
    }

    /// <summary>Every row of a table as text, in a stable order.</summary>
    public static string Dump(IDbConnection connection, string table)
    {
      using (var command = connection.CreateCommand())
      {
        command.CommandText = "SELECT * FROM [" + table + "]";
        var rows = new System.Collections.Generic.List<string>();
        using (var reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            var values = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
              var value = reader.GetValue(i);
              // byte[] values become Base64, and everything else uses the invariant culture, so
              // dates and numbers read the same on any machine. DBNull becomes "".
              values[i] = value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            rows.Add(string.Join("|", values));
          }
        }
        // An ordinal sort makes the dump independent of the order in which each engine returns
        // rows.
        rows.Sort(StringComparer.Ordinal);
        return string.Join("\n", rows);
      }
    }

    public static string DumpSqlite(string file, string table)
    {
      using (var connection = new SQLiteConnection("Data Source=" + file))
      {
        connection.Open();
        return Dump(connection, table);
      }
    }
  }
}
