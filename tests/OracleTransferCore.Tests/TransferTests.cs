/*
 * Tests the Oracle transfer by running the example program's Main, plus SelectSqlCommand and
 * InsertSqlCommand directly. CreateSources builds the seven SQL Server source databases under a
 * random prefix, once, and seeds master. Instance calls the example's "schemas" command to prepare
 * a new Oracle data source. Example captures what Main writes and returns its exit code. Oracle
 * and Hex format the copied rows as text for comparison.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Oracle.DataAccess.Client;
using OracleTransferCore;
using Sitecore.DALSALIA.Data.Provider.Script;
using SqlCommands;
using Xunit;

// The example's runs swap Console.Out: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OracleTransferCore.Tests
{
  /// <summary>The Oracle transfer through its example, from the SQL Server stand-in (SQLSERVER_HOST/SQLSERVER_PORT) into the Oracle
  /// client stand-in (schemas under ORACLE_DATA_ROOT, a Data Source per test).</summary>
  public class TransferTests
  {
    static readonly string SqlServer = (Environment.GetEnvironmentVariable("SQLSERVER_HOST") ?? "127.0.0.1") + "," + (Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330");
    /// <summary>
    /// Fixed times, so the copied values can be compared in sortable "s" form.
    /// </summary>
    static readonly DateTime Created = new DateTime(2005, 1, 2, 3, 4, 5), Queued = new DateTime(2006, 7, 8, 9, 10, 11);
    static readonly Guid Item = Guid.NewGuid();
    /// <summary>
    /// 2505 characters with a quote, which exercises the long-value path and quote escaping
    /// together.
    /// </summary>
    static readonly string Long = "it's " + new string('x', 2500);
    /// <summary>
    /// Lazy builds the sources once, and both example runs read them through Sources.Value.
    /// </summary>
    static readonly Lazy<string> Sources = new Lazy<string>(CreateSources);

    static object Sql(string database, string sql, params object[] values)
    {
      using (var connection = new SqlConnection("Data Source=" + SqlServer + ";Initial Catalog=" + database + ";User ID=sa;Password=sa"))
      {
        connection.Open();
        var command = new SqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++)
          command.Parameters.AddWithValue("@p" + i, values[i]);
        return command.ExecuteScalar();
      }
    }

    /// <summary>The seven databases &lt;prefix&gt;&lt;db&gt; with the CMS tables; master holds an item, its fields, one value over 2000 characters, a queued publish and a long workflow comment.</summary>
    static string CreateSources()
    {
      // For example "i5_" plus 8 hex digits plus "_", so repeated runs do not clash on database
      // names.
      var prefix = "i5_" + Guid.NewGuid().ToString("N").Substring(0, 8) + "_";
      foreach (string db in Scripts.DBNames)
      {
        // CREATE DATABASE is sent from master, then the schema script runs in the new database.
        Sql("master", "CREATE DATABASE [" + prefix + db + "]");
        Sql(prefix + db, ScriptManager.LoadScript("SQLServer/schema.sql"));
      }
      var master = prefix + "master";
      // MasterID is Guid.Empty, which the first test expects back as 32 zeros.
      Sql(master, "INSERT INTO Items VALUES (@p0,'home',@p1,@p2,@p1,@p3,@p3)", Item, Guid.NewGuid(), Guid.Empty, Created);
      Sql(master, "INSERT INTO SharedFields VALUES (@p0,@p1,@p0,'shared',@p2,@p2)", Guid.NewGuid(), Item, Created);
      Sql(master, "INSERT INTO UnversionedFields VALUES (@p0,@p1,'en',@p0,'unversioned',@p2,@p2)", Guid.NewGuid(), Item, Created);
      Sql(master, "INSERT INTO VersionedFields VALUES (@p0,@p1,'en',1,@p0,@p2,@p3,@p3)", Guid.NewGuid(), Item, "short", Created);
      // Version 1 holds a short value and version 2 holds Long, so both storage paths get copied.
      Sql(master, "INSERT INTO VersionedFields VALUES (@p0,@p1,'en',2,@p0,@p2,@p3,@p3)", Guid.NewGuid(), Item, Long, Created);
      Sql(master, "INSERT INTO PublishQueue (ID,ItemID,Language,Version,Action,[Date]) VALUES (@p0,@p1,'en',1,'Publish',@p2)", Guid.NewGuid(), Item, Queued);
      Sql(master, "INSERT INTO WorkflowHistory (ID,ItemID,Language,Version,OldState,NewState,Text,[User],[Date]) VALUES (@p0,@p1,'en',1,'a','b',@p2,'sa',@p3)", Guid.NewGuid(), Item, Long, Queued);
      return prefix;
    }

    /// <summary>Runs the example's Main; returns its exit code and output.</summary>
    static int Example(out string output, params string[] args)
    {
      // output is set in finally, so the text is captured and Console.Out restored even if Main
      // throws.
      var writer = new StringWriter();
      var old = Console.Out;
      Console.SetOut(writer);
      try
      {
        return Program.Main(args);
      }
      finally
      {
        Console.SetOut(old);
        output = writer.ToString();
      }
    }

    /// <summary>A new Oracle instance with the example's schemas.</summary>
    static string Instance()
    {
      var instance = "i5-" + Guid.NewGuid().ToString("N").Substring(0, 8);
      string output;
      // The output is the assertion message, so a failure shows what the example printed.
      Assert.True(Example(out output, "schemas", instance, "cms_") == 0, output);
      return instance;
    }

    /// <summary>The rows of a query on an Oracle schema, values joined by '|', rows by '\n'.</summary>
    static string Oracle(string instance, string user, string sql)
    {
      // Each schema's password is its user name.
      using (var connection = new OracleConnection("Data Source=" + instance + ";User Id=" + user + ";Password=" + user))
      {
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        var rows = new System.Collections.Generic.List<string>();
        using (var reader = command.ExecuteReader())
          while (reader.Read())
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i) is DateTime ? ((DateTime)reader.GetValue(i)).ToString("s") : Convert.ToString(reader.GetValue(i)))));
        return string.Join("\n", rows);
      }
    }

    static string Hex(Guid id)
    {
      // Uppercase hex of ToByteArray with no dashes. That byte order differs from the GUID's text
      // in its first three groups. This is the form the tests expect IDs to take in Oracle and in
      // InsertSqlCommand's literals.
      return BitConverter.ToString(id.ToByteArray()).Replace("-", "");
    }

    [Fact]
    public void ExampleCopiesEveryTableOfEachDatabaseIntoItsSchema()
    {
      var instance = Instance();
      string output;
      // The arguments are the source server, user, password and database prefix, an empty value,
      // the instance and the schema prefix.
      Assert.True(Example(out output, SqlServer, "sa", "sa", Sources.Value, "", instance, "cms_") == 0, output);

      Assert.EndsWith("HasErrors: False" + Environment.NewLine, output);
      // The output shows each table being cleared right before it is copied.
      Assert.Contains("Clearing table: archive.versionedfields" + Environment.NewLine + "Copying table: archive.versionedfields", output);
      Assert.Contains("Copying table: web.history", output);
      Assert.DoesNotContain("recyclebin.history", output);
      // Exactly seven lines of the output start with "  row ".
      Assert.Equal(7, output.Split('\n').Count(l => l.StartsWith("  row ")));
      Assert.Equal(Hex(Item) + "|home|00000000000000000000000000000000|2005-01-02T03:04:05", Oracle(instance, "cms_master", "SELECT ID, Name, MasterID, Created FROM items"));
      Assert.Equal("shared|", Oracle(instance, "cms_master", "SELECT nValue, Value FROM sharedfields"));
      Assert.Equal("unversioned|", Oracle(instance, "cms_master", "SELECT nValue, Value FROM unversionedfields"));
      // The short value sits in nValue with Value empty. The long one shows "(BLOB)" in nValue and
      // its full text in Value.
      Assert.Equal("1|short|\n2|(BLOB)|" + Long, Oracle(instance, "cms_master", "SELECT Version, nValue, Value FROM versionedfields ORDER BY Version"));
      Assert.Equal("Publish|2006-07-08T09:10:11|1", Oracle(instance, "cms_master", "SELECT Action, \"Date\", \"Index\" FROM publishqueue"));
      Assert.Equal(Long + "|sa|2006-07-08T09:10:11", Oracle(instance, "cms_master", "SELECT Text, \"User\", \"Date\" FROM workflowhistory"));
      // Only master was seeded, so web's items table stays empty.
      Assert.Equal("0", Oracle(instance, "cms_web", "SELECT COUNT(*) FROM items"));
    }

    [Fact]
    public void FailingTableEndsTheRunWithTheError()
    {
      var instance = Instance();
      // With publishqueue gone from cms_arc, the DELETE that clears archive's table fails with
      // ORA-00942.
      Oracle(instance, "cms_arc", "DROP TABLE publishqueue");
      string output;
      Assert.Equal(1, Example(out output, SqlServer, "sa", "sa", Sources.Value, "", instance, "cms_"));

      Assert.Contains("Clearing table: archive.publishqueue" + Environment.NewLine + "Error: System.Exception: Cannot execute batch (DELETE FROM publishqueue;) ---> Oracle.DataAccess.Client.OracleException: ORA-00942", output);
      // Exactly one error line appears, and extranet is never reached, so the first failing table
      // ends the run with exit code 1.
      Assert.Single(output.Split('\n'), l => l.StartsWith("Error: "));
      Assert.DoesNotContain("extranet", output);
      Assert.EndsWith("HasErrors: True" + Environment.NewLine, output);
    }

    [Fact]
    public void SelectSqlCommandParsesEachColumn()
    {
      // Column and table names are upper-cased, the spaces after commas are dropped, and FROM is
      // upper-cased.
      Assert.Equal("select NAME,ID,CREATED FROM ITEMS", SelectSqlCommand.Parse("select Name, ID, Created from items").GetSql());
    }

    [Fact]
    public void InsertSqlCommandWritesLiteralsOrPlainBinds()
    {
      var table = new DataTable();
      foreach (var name in new[] { "ID", "Name", "Date", "Index", "User", "Empty", "Missing" })
        table.Columns.Add(name, name == "ID" ? typeof(Guid) : name == "Date" ? typeof(DateTime) : name == "Index" ? typeof(int) : typeof(string));
      var id = Guid.NewGuid();
      // Empty and Missing hold "" and DBNull. Neither appears in the expected column list, and
      // Date, Index and User come out in double quotes.
      table.Rows.Add(id, "it's", Queued, 3, "sa", "", DBNull.Value);
      table.Rows.Add(id, Long, Queued, 3, "sa", "", DBNull.Value);
      var reader = table.CreateDataReader();
      var command = new InsertSqlCommand { TableName = "publishqueue" };

      reader.Read();
      command.ProcessRecord(reader);
      Assert.False(command.HasBlob);
      // Without a long value the row is written as literals, with the quote in "it's" doubled and
      // the date as '8/7/2006 9:10:11'.
      Assert.Equal("INSERT INTO publishqueue (ID,Name,\"Date\",\"Index\",\"User\") VALUES('" + Hex(id) + "','it''s','8/7/2006 9:10:11',3,'sa')", command.GetSql());

      // Reset clears the command so the same instance can take the next record.
      command.Reset();
      reader.Read();
      command.ProcessRecord(reader);
      // The 2505-character Name sets HasBlob. FillCommand then binds each value to a :a-prefixed
      // parameter, and only Name is typed NClob.
      Assert.True(command.HasBlob);
      var oracle = (OracleCommand)command.FillCommand(new OracleCommand());
      Assert.Equal("INSERT INTO publishqueue (ID,Name,\"Date\",\"Index\",\"User\") VALUES (:aID,:aName,:aDate,:aIndex,:aUser)", oracle.CommandText);
      Assert.Equal(new object[] { Hex(id), Long, "8/7/2006 9:10:11", 3, "sa" }, oracle.Parameters.Cast<OracleParameter>().Select(p => p.Value));
      Assert.Equal(new[] { "aName" }, oracle.Parameters.Cast<OracleParameter>().Where(p => p.OracleDbType == OracleDbType.NClob).Select(p => p.ParameterName));
    }
  }
}
