/*
 * Builds the SQLite CMS and Security sample databases that the other migration test classes copy,
 * and tests SQLite-to-SQLite migration, the tool's argument handling and its failure exits. Each
 * table these builders fill gets one row with fixed timestamps, so every copy can be checked with
 * a "records count: 1" line and a dump comparison. The table listing is also checked to leave out
 * SQLite's internal tables.
 */
using System;
using System.IO;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Schema;
using Xunit;

namespace Sitecore.DALSALIA.Tests
{
  public class SqliteMigrateTests
  {
    internal static string CmsSource()
    {
      // CreateSqlite makes a new file with the schema for the given type. Rows are then added with
      // @p0, @p1 and so on, bound in argument order.
      var file = MigrateRun.CreateSqlite(DatabaseType.CMS);
      var item = Guid.NewGuid();
      var now = new DateTime(2020, 1, 2, 3, 4, 5);
      // @p5 fills both trailing date columns, and Guid.Empty goes into the fourth column.
      MigrateRun.Execute(file, "INSERT INTO Items VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p5)", item, "home", Guid.NewGuid(), Guid.Empty, Guid.NewGuid(), now);
      MigrateRun.Execute(file, "INSERT INTO SharedFields VALUES (@p0,@p1,@p2,@p3,@p4,@p4)", Guid.NewGuid(), item, Guid.NewGuid(), "shared", now);
      MigrateRun.Execute(file, "INSERT INTO UnversionedFields VALUES (@p0,@p1,'en',@p2,@p3,@p4,@p4)", Guid.NewGuid(), item, Guid.NewGuid(), "unversioned", now);
      // The non-ASCII character checks that text survives each copy unchanged.
      MigrateRun.Execute(file, "INSERT INTO VersionedFields VALUES (@p0,@p1,'en',1,@p2,@p3,@p4,@p4)", Guid.NewGuid(), item, Guid.NewGuid(), "versioned \u2032", now);
      // The Tasks row refers to the Items row through @p2.
      MigrateRun.Execute(file, "INSERT INTO Tasks VALUES (@p0,@p1,'t','p','r',@p2,'master',1,0,NULL)", Guid.NewGuid(), now, item);
      return file;
    }

    internal static string SecuritySource()
    {
      var file = MigrateRun.CreateSqlite(DatabaseType.Security);
      var app = Guid.NewGuid();
      var user = Guid.NewGuid();
      var now = new DateTime(2020, 1, 2, 3, 4, 5);
      MigrateRun.Execute(file, "INSERT INTO aspnet_Applications VALUES ('sitecore','sitecore',@p0,NULL)", app);
      MigrateRun.Execute(file, "INSERT INTO aspnet_Users VALUES (@p0,@p1,'sitecore\\admin','sitecore\\admin',NULL,0,@p2)", app, user, now);
      MigrateRun.Execute(file, "INSERT INTO aspnet_Membership VALUES (@p0,@p1,'pwd',1,'salt',NULL,'a@b.c','a@b.c',NULL,NULL,1,0,@p2,@p2,@p2,@p2,0,@p2,0,@p2,NULL)", app, user, now);
      // ApplicationName is the empty string here, which is the case the Oracle round trip checks.
      MigrateRun.Execute(file, "INSERT INTO RolesInRoles VALUES (@p0,'sitecore\\Author','sitecore\\Editor','',@p1)", Guid.NewGuid(), now);
      return file;
    }

    [Fact]
    public void HelpAndMissingArguments()
    {
      string output;
      Assert.Equal(0, MigrateRun.Run(out output, "HELP"));
      Assert.Contains("Usage : migrate", output);
      Assert.Contains("Defines the target for the migration tool.", output);

      // Only a source is given, so the output starts with the missing-binding message and then
      // prints the usage.
      MigrateRun.Run(out output, "sqlite:Data Source=x.db");
      Assert.StartsWith("Migration failed: missing binding argument.", output);
      Assert.Contains("Usage : migrate", output);
    }

    [Theory]
    [InlineData("CMS", "Items,SharedFields,UnversionedFields,VersionedFields,Tasks")]
    [InlineData("Security", "aspnet_Applications,aspnet_Users,aspnet_Membership,RolesInRoles")]
    public void CopiesEveryRowIntoANewSqliteFile(string type, string tables)
    {
      var source = type == "CMS" ? CmsSource() : SecuritySource();
      var target = MigrateRun.TempFile("target.db");
      // The target holds plain text, so the run has to delete it before creating the database, as
      // the "Database deleted" line checks.
      File.WriteAllText(target, "not a database");

      string output;
      Assert.True(MigrateRun.Run(out output, "sqlite:Data Source=" + source, "sqlite:Data Source=" + target, "verbose") == 0, output);

      Assert.Contains("Database deleted: Data Source=" + target, output);
      Assert.Contains("Database created: Data Source=" + target, output);
      Assert.Contains("Database finalized: Data Source=" + target, output);
      Assert.Contains("Processed records: 1.", output);
      // No table with the sqlite_ prefix, which SQLite reserves for its own tables, may appear in
      // the log.
      Assert.DoesNotContain("sqlite_", output);
      foreach (var table in tables.Split(','))
      {
        Assert.Contains("Copying table: " + table + ", records count: 1", output);
        Assert.Contains("Copied table: " + table, output);
        Assert.Equal(MigrateRun.DumpSqlite(source, table), MigrateRun.DumpSqlite(target, table));
      }
    }

    [Fact]
    public void MissingSourceFailsAndIsNotCreated()
    {
      var source = MigrateRun.TempFile("missing.db");
      string output;
      Assert.Equal(1, MigrateRun.Run(out output, "sqlite:Data Source=" + source, "sqlite:Data Source=" + MigrateRun.TempFile("t.db")));
      Assert.Contains("Migration failed with error", output);
      Assert.Contains("does not exist", output);
      // Opening a missing SQLite file normally creates it. The failed run must not leave an empty
      // file at the source path.
      Assert.False(File.Exists(source));
    }

    [Fact]
    public void TablesAreBaseTablesOnly()
    {
      var provider = new SQLiteProvider("Data Source=" + CmsSource());
      // AUTOINCREMENT makes SQLite create sqlite_sequence once a row is inserted, and GetTables
      // has to leave that table out.
      MigrateRun.Execute(((DbProvider)provider).ConnectionString.Substring("Data Source=".Length), "CREATE TABLE Numbered (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT)");
      MigrateRun.Execute(((DbProvider)provider).ConnectionString.Substring("Data Source=".Length), "INSERT INTO Numbered (Name) VALUES ('a')");
      var names = string.Join(",", System.Linq.Enumerable.Select(SchemaManager.GetTables(provider), t => t.Name));
      Assert.Contains("Numbered", names);
      Assert.DoesNotContain("sqlite_sequence", names);
      // The extra table does not change the detected database type.
      Assert.Equal(DatabaseType.CMS, provider.DatabaseType);
    }

    [Fact]
    public void UnknownProviderNameFails()
    {
      string output;
      // An unknown prefix before the colon ends with exit code 1 and the generic failure text.
      Assert.Equal(1, MigrateRun.Run(out output, "nosuch:x", "sqlite:Data Source=" + MigrateRun.TempFile("t.db")));
      Assert.Contains("Migration failed with error", output);
    }
  }
}
