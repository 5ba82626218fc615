/*
 * Tests the scBCP tool by invoking its non-public static Main through reflection in this process
 * and capturing what it writes to the console. One test builds a SQL Server table with an ntext
 * column, dumps it, and checks both the comma-separated text file and the LOB file written for
 * each row. The other checks that too few arguments print the usage line.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Sitecore.DALSALIA.Tests
{
  /// <summary>scBCP dumping a table of the SQL Server stand-in.</summary>
  public class ScBcpTests
  {
    static string Run(params string[] args)
    {
      // Main is non-public, hence the NonPublic flag. Invoke wraps anything Main throws in a
      // TargetInvocationException.
      var main = Assembly.Load("scBCP").GetType("scBCP").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
      var writer = new StringWriter();
      var old = Console.Out;
      Console.SetOut(writer);
      try
      {
        main.Invoke(null, new object[] { args });
      }
      finally
      {
        // Console.Out is restored in finally, so a failing Main cannot leave later tests writing
        // into this StringWriter.
        Console.SetOut(old);
      }
      return writer.ToString();
    }

    [Fact]
    public void DumpsATableWithItsLobFiles()
    {
      var id = Guid.NewGuid();
      var database = SqlServerMigrateTests.NewDatabase(
        "CREATE TABLE [Fields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Version] int NOT NULL, [Language] nvarchar(50) NOT NULL)",
        "INSERT INTO [Fields] VALUES ('" + id + "', N'long \u2032 text', '2020-01-02 03:04:05.007', 5, '')",
        "INSERT INTO [Fields] VALUES (NEWID(), N'second', '2021-12-31 23:59:59', -1, N'en')");
      var folder = Path.GetDirectoryName(MigrateRun.TempFile("x")) + "/";

      // The arguments are the connection string, the table, the LOB folder and the dump folder, in
      // the order of the usage line.
      var output = Run(SqlServerMigrateTests.Server(database), "Fields", folder + "lob/", folder);

      Assert.Equal("Copying row: 0" + Environment.NewLine + "Copying row: 1" + Environment.NewLine, output);
      var lines = File.ReadAllLines(folder + "Fields.txt");
      var raw = BitConverter.ToString(id.ToByteArray()).Replace("-", "");
      // The GUID is written as the hex of its raw bytes, and the ntext value as the path of its
      // LOB file (the LOB folder plus table, column and row index joined by backslashes). The
      // empty Language is written as a single space.
      Assert.Equal(raw + "," + folder + "lob/Fields\\Value\\field.0,2020-01-02 03:04:05.007,5, ", lines[0]);
      Assert.EndsWith(",2021-12-31 23:59:59.000,-1,en", lines[1]);
      Assert.Equal("long \u2032 text", File.ReadAllText(folder + "lob/Fields\\Value\\field.0"));
      Assert.Equal("second", File.ReadAllText(folder + "lob/Fields\\Value\\field.1"));
    }

    [Fact]
    public void FewerThanThreeArgumentsPrintTheUsage()
    {
      Assert.Contains("scBCP {connection string} {table name} {LOB folder} [{DUMP folder}]", Run("Data Source=127.0.0.1", "Fields"));
    }
  }
}
