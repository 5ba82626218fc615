/*
 * Tests migrations between SQLite files and a SQL Server instance on 127.0.0.1. The helpers create
 * uniquely named databases through master, run statements in them, and dump tables through
 * MigrateRun.Dump; the other test classes reuse Server and NewDatabase. The tests cover a full CMS
 * round trip, copying tables only after the tables their foreign keys point to, and finishing a
 * table skipped partway through without copying its committed rows again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Win32;
using Sitecore.DALSALIA.Data.Context;
using Sitecore.DALSALIA.Data.Provider.Script;
using Sitecore.DALSALIA.Regedit;
using Sitecore.DALSALIA.Utility;
using Xunit;

namespace Sitecore.DALSALIA.Tests
{
  /// <summary>Migrations to and from the SQL Server stand-in, whose port comes from SQLSERVER_PORT (default 14330).</summary>
  public class SqlServerMigrateTests
  {
    internal static string Server(string database)
    {
      var port = Environment.GetEnvironmentVariable("SQLSERVER_PORT");
      // An empty SQLSERVER_PORT counts as unset. The host and credentials are fixed.
      return "Data Source=127.0.0.1," + (string.IsNullOrEmpty(port) ? "14330" : port) + ";Initial Catalog=" + database + ";User ID=backend;Password=backend";
    }

    internal static string NewDatabase(params string[] statements)
    {
      // Twelve hex digits of a new GUID keep the name clear of databases left by earlier runs.
      var name = "i3_" + Guid.NewGuid().ToString("N").Substring(0, 12);
      // The CREATE runs through master because the new database can't be connected to yet. The
      // given statements then run in it, each on a new connection.
      ExecuteOn("master", "CREATE DATABASE [" + name + "]");
      foreach (var statement in statements)
      {
        ExecuteOn(name, statement);
      }
      return name;
    }

    internal static void ExecuteOn(string database, string sql)
    {
      using (var connection = new SqlConnection(Server(database)))
      {
        connection.Open();
        new SqlCommand(sql, connection).ExecuteNonQuery();
      }
    }

    static string DumpSqlServer(string database, string table)
    {
      using (var connection = new SqlConnection(Server(database)))
      {
        connection.Open();
        return MigrateRun.Dump(connection, table);
      }
    }

    [Fact]
    public void CmsDatabaseGoesToSqlServerAndBackWithEveryRow()
    {
      var source = SqliteMigrateTests.CmsSource();
      var now = new DateTime(2021, 5, 6, 7, 8, 9);
      // CmsSource leaves these tables empty, so each one gets a single row here. The same
      // timestamp is used throughout so that dumps compare exactly.
      MigrateRun.Execute(source, "INSERT INTO PublishQueue VALUES (@p0,@p1,'en',1,'Publish',@p2,1)", Guid.NewGuid(), Guid.NewGuid(), now);
      MigrateRun.Execute(source, "INSERT INTO WorkflowHistory VALUES (@p0,@p1,'en',1,'a','b','text','sitecore\\admin',@p2,1)", Guid.NewGuid(), Guid.NewGuid(), now);
      // A 20000-byte value (0 to 255, repeating) checks that a large binary column survives both
      // directions byte for byte.
      MigrateRun.Execute(source, "INSERT INTO Blobs VALUES (@p0,@p1,0,@p2,@p3)", Guid.NewGuid(), Guid.NewGuid(), Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray(), now);
      // The database is only named here. The migrate run creates it, as the "Database created"
      // check shows.
      var database = "i3_" + Guid.NewGuid().ToString("N").Substring(0, 12);
      var back = MigrateRun.TempFile("back.db");

      string output;
      Assert.True(MigrateRun.Run(out output, "sqlite:Data Source=" + source, "sqlserver:" + Server(database)) == 0, output);
      Assert.Contains("Database created: " + Server(database), output);
      // The second run copies from SQL Server into a new SQLite file, so the dump comparison
      // covers both directions.
      Assert.True(MigrateRun.Run(out output, "sqlserver:" + Server(database), "sqlite:Data Source=" + back) == 0, output);
      Assert.Contains("Database finalized: Data Source=" + back, output);

      foreach (var table in "Items,SharedFields,UnversionedFields,VersionedFields,Tasks,PublishQueue,WorkflowHistory,Blobs".Split(','))
      {
        Assert.Contains("Copying table: " + table + ", records count: 1", output);
        Assert.Equal(MigrateRun.DumpSqlite(source, table), MigrateRun.DumpSqlite(back, table));
      }
    }

    [Fact]
    public void TablesWaitForTheTablesTheirKeysReferTo()
    {
      // the security tables of the SQLite scripts, made children first
      var statements = ScriptManager.LoadScript("SQLite/security.sql").Split(new[] { "\n;" }, StringSplitOptions.RemoveEmptyEntries)
        .Where(s => s.Trim().Length > 0).Reverse().ToList();
      // The reversed script statements create the source tables, so referencing tables come before
      // the tables they refer to.
      var source = MigrateRun.TempFile("security.db");
      statements.ForEach(s => MigrateRun.Execute(source, s));
      var app = Guid.NewGuid();
      var user = Guid.NewGuid();
      var now = new DateTime(2020, 1, 2, 3, 4, 5);
      MigrateRun.Execute(source, "INSERT INTO aspnet_Applications VALUES ('sitecore','sitecore',@p0,NULL)", app);
      MigrateRun.Execute(source, "INSERT INTO aspnet_Users VALUES (@p0,@p1,'sitecore\\admin','sitecore\\admin',NULL,0,@p2)", app, user, now);
      MigrateRun.Execute(source, "INSERT INTO aspnet_Membership VALUES (@p0,@p1,'pwd',1,'salt',NULL,'a@b.c','a@b.c',NULL,NULL,1,0,@p2,@p2,@p2,@p2,0,@p2,0,@p2,NULL)", app, user, now);
      var database = "i3_" + Guid.NewGuid().ToString("N").Substring(0, 12);

      string output;
      // The tool has to notice the missing parent rows and postpone the dependent tables rather
      // than fail the run.
      Assert.True(MigrateRun.Run(out output, "sqlite:Data Source=" + source, "sqlserver:" + Server(database)) == 0, output);

      Assert.Contains("Table: aspnet_Users was skipped", output);
      Assert.Contains("Table: aspnet_Membership was skipped", output);
      // The newline is included so that one table name can't match a longer name that starts with
      // it.
      var order = new[] { "aspnet_Applications", "aspnet_Users", "aspnet_Membership" }.Select(t => output.IndexOf("Copied table: " + t + Environment.NewLine)).ToList();
      // The order shows that the postponed tables were copied only after aspnet_Applications.
      Assert.True(order[0] < order[1] && order[1] < order[2], output);
      foreach (var table in new[] { "aspnet_Applications", "aspnet_Users", "aspnet_Membership" })
      {
        Assert.Equal(MigrateRun.DumpSqlite(source, table), DumpSqlServer(database, table));
      }
    }

    [Fact]
    public void RowsCommittedBeforeASkipAreNotCopiedAgain()
    {
      var source = MigrateRun.TempFile("source.db");
      foreach (var table in new[] { "Items", "A", "C", "B" })
      {
        // The tables are created in the order Items, A, C, B, so C comes before B. Only the SQL
        // Server copy of C has foreign keys to A and B.
        MigrateRun.Execute(source, "CREATE TABLE [" + table + "] ([ID] int NOT NULL PRIMARY KEY" + (table == "C" ? ", [A] int NULL, [B] int NULL)" : ")"));
      }
      // Row 1 of C refers to A and row 2 refers to B. When C is copied, row 1 can be inserted but
      // row 2 cannot until B has been copied.
      MigrateRun.Execute(source, "INSERT INTO A VALUES (1); INSERT INTO B VALUES (1); INSERT INTO C VALUES (1, 1, NULL); INSERT INTO C VALUES (2, NULL, 1)");
      var database = NewDatabase("CREATE TABLE [Items] ([ID] int NOT NULL PRIMARY KEY)", "CREATE TABLE [A] ([ID] int NOT NULL PRIMARY KEY)",
        "CREATE TABLE [B] ([ID] int NOT NULL PRIMARY KEY)",
        "CREATE TABLE [C] ([ID] int NOT NULL PRIMARY KEY, [A] int NULL REFERENCES [A] ([ID]), [B] int NULL REFERENCES [B] ([ID]))");
      var skipped = new List<string>();
      // TableSkipped fires for each postponed table, and the handler records the names in the
      // order reported.
      var context = new TransferContext(false, new Dictionary<string, string>());
      context.TableSkipped += (sender, e) => skipped.Add(e.Table.Name);

      // one row a transaction: C's first row is committed before its second fails on B
      var key = Registry.CurrentUser.CreateSubKey(DcRegistry.ApplicationKey);
      // The value is removed in finally, so later tests see the default packet size again. This
      // shared setting is why test parallelization is disabled.
      key.SetValue(DcRegistry.InsertTransactionPacketValue, 1);
      try
      {
        TransferUtil.CopyDatabase("sqlite:Data Source=" + source, "sqlserver:" + Server(database), context);
      }
      finally
      {
        key.DeleteValue(DcRegistry.InsertTransactionPacketValue);
      }

      // Only C is skipped. The equal dump means the second pass added only row 2: inserting row 1
      // again would hit its primary key or duplicate it.
      Assert.Equal(new[] { "C" }, skipped);
      Assert.Equal(MigrateRun.DumpSqlite(source, "C"), DumpSqlServer(database, "C"));
    }
  }
}
