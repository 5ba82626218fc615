/*
 * Tests the migrate console and MySqlProvider against MariaDB. Server builds the connection string
 * from the environment, Database adds a database name to it, and Scalar runs one parameterized
 * statement per connection. Sources come from SqliteMigrateTests and MigrateRun, and a round trip
 * into MySQL and back to SQLite must reproduce every dumped row.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Schema;
using Xunit;

namespace Sitecore.DALSALIA.Tests
{
  /// <summary>`migrate` to and from MariaDB; its address comes from MYSQL_HOST, MYSQL_PORT, MYSQL_USER and MYSQL_PASSWORD.</summary>
  public class MySqlMigrateTests
  {
    static string Setting(string name, string value)
    {
      return Environment.GetEnvironmentVariable(name) ?? value;
    }

    internal static string Server()
    {
      // Each part falls back to its default only when its variable is unset.
      return "Server=" + Setting("MYSQL_HOST", "127.0.0.1") + ";Port=" + Setting("MYSQL_PORT", "3307") +
             ";Uid=" + Setting("MYSQL_USER", "backend") + ";Pwd=" + Setting("MYSQL_PASSWORD", "backend");
    }

    internal static string Database(string name)
    {
      return Server() + ";Database=" + name;
    }

    /// <summary>
    /// Scalar is also used for DDL and inserts; ExecuteScalar then returns null, which those
    /// callers ignore.
    /// </summary>
    internal static object Scalar(string connection, string sql, params object[] values)
    {
      using (var c = new MySqlConnection(connection))
      {
        c.Open();
        var command = c.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
        {
          command.Parameters.AddWithValue("@p" + i, values[i]);
        }
        return command.ExecuteScalar();
      }
    }

    [Theory]
    [InlineData("CMS", "Items,SharedFields,UnversionedFields,VersionedFields,Tasks")]
    [InlineData("Security", "aspnet_Applications,aspnet_Users,aspnet_Membership,RolesInRoles")]
    public void RoundTripThroughMySqlKeepsEveryRow(string type, string tables)
    {
      var source = type == "CMS" ? SqliteMigrateTests.CmsSource() : SqliteMigrateTests.SecuritySource();
      var db = "i6_" + type.ToLower();
      // The database is created with a Junk table first, so the checks below show that migrate
      // deletes it and creates it anew.
      Scalar(Server(), "CREATE DATABASE IF NOT EXISTS " + db);
      Scalar(Database(db), "CREATE TABLE IF NOT EXISTS Junk (a int)");

      string output;
      Assert.True(MigrateRun.Run(out output, "sqlite:Data Source=" + source, "mysql:" + Database(db)) == 0, output);
      Assert.Contains("Database deleted: " + Database(db), output);
      Assert.Contains("Database created: " + Database(db), output);
      Assert.Contains("Database finalized: " + Database(db), output);
      Assert.Equal(0L, Scalar(Server(), "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @p0 AND table_name = 'Junk'", db));
      foreach (var table in tables.Split(','))
      {
        // Each listed table is reported as copied with one record.
        Assert.Contains("Copying table: " + table + ", records count: 1", output);
      }

      // GUIDs as their 36-character text, booleans as 0/1, the illegal character replaced.
      var first = tables.Split(',')[0];
      // Index 0 for CMS and 2 for Security picks the dumped field that holds the GUID compared
      // below.
      var id = MigrateRun.DumpSqlite(source, first).Split('|')[type == "CMS" ? 0 : 2];
      // The cast to CHAR compares against the GUID's 36-character text.
      Assert.Equal(1L, Scalar(Database(db), "SELECT COUNT(*) FROM `" + first + "` WHERE CAST(`" + (type == "CMS" ? "ID" : "ApplicationId") + "` AS CHAR) = @p0", id));
      if (type == "CMS")
      {
        Assert.Equal("1,0", Scalar(Database(db), "SELECT CONCAT(`Pending`, ',', `Disabled`) FROM `Tasks`"));
        Assert.Equal("versioned '", Scalar(Database(db), "SELECT `Value` FROM `VersionedFields`"));
      }

      var back = MigrateRun.TempFile("back.db");
      // Copies back into a fresh SQLite file so the two dumps can be compared table by table.
      Assert.True(MigrateRun.Run(out output, "mysql:" + Database(db), "sqlite:Data Source=" + back) == 0, output);
      foreach (var table in tables.Split(','))
      {
        // The source's U+2032 characters are turned into apostrophes before comparing, since the
        // copy stores an apostrophe in their place.
        Assert.Equal(MigrateRun.DumpSqlite(source, table).Replace('\u2032', '\''), MigrateRun.DumpSqlite(back, table));
      }
    }

    [Fact]
    public void MySqlGeneratesIndexSequenceAndStamp()
    {
      var source = MigrateRun.CreateSqlite(DatabaseType.CMS);
      var now = new DateTime(2020, 1, 2, 3, 4, 5);
      // Each row carries 5 in its Index, Sequence or Stamp column. After migration each reads 1,
      // so MySQL generates these values rather than copying them.
      MigrateRun.Execute(source, "INSERT INTO PublishQueue VALUES (@p0,@p1,'en',1,'a',@p2,5)", Guid.NewGuid(), Guid.NewGuid(), now);
      MigrateRun.Execute(source, "INSERT INTO WorkflowHistory VALUES (@p0,@p1,'en',1,'a','b','t','u',@p2,5)", Guid.NewGuid(), Guid.NewGuid(), now);
      MigrateRun.Execute(source, "INSERT INTO EventQueue VALUES (@p0,'e','i','d','n',1,0,'u',5,@p1)", Guid.NewGuid(), now);

      string output;
      Assert.True(MigrateRun.Run(out output, "sqlite:Data Source=" + source, "mysql:" + Database("i6_generated")) == 0, output);
      Assert.Equal("1,1,1", Scalar(Database("i6_generated"),
        "SELECT CONCAT((SELECT `Index` FROM `PublishQueue`), ',', (SELECT `Sequence` FROM `WorkflowHistory`), ',', (SELECT `Stamp` FROM `EventQueue`))"));
    }

    [Fact]
    public void TablesComeFromTheConnectionDatabaseOnly()
    {
      Scalar(Server(), "CREATE DATABASE IF NOT EXISTS i6_other");
      Scalar(Database("i6_other"), "CREATE TABLE IF NOT EXISTS Items (a int)");
      Scalar(Server(), "DROP DATABASE IF EXISTS i6_empty");
      Scalar(Server(), "CREATE DATABASE i6_empty");

      // i6_empty has no tables even though i6_other on the same server has Items, so GetTables
      // reads only the connection's database.
      Assert.Empty(SchemaManager.GetTables(new MySqlProvider(Database("i6_empty"))));
      Assert.Equal("Items", SchemaManager.GetTables(new MySqlProvider(Database("i6_other"))).Single().Name);

      string output;
      // With no tables, migrate cannot tell what kind of database the source is, and it exits with
      // 1.
      Assert.Equal(1, MigrateRun.Run(out output, "mysql:" + Database("i6_empty"), "sqlite:Data Source=" + MigrateRun.TempFile("t.db")));
      Assert.Contains("Unknown database type", output);
    }

    [Theory]
    [InlineData("INSERT INTO Child VALUES (1, 99)", true)]
    [InlineData("INSERT INTO Parent VALUES (1)", false)]
    public void OnlyTheForeignKeyErrorIsSkipped(string insert, bool skipped)
    {
      Scalar(Server(), "DROP DATABASE IF EXISTS i6_fk");
      Scalar(Server(), "CREATE DATABASE i6_fk");
      Scalar(Database("i6_fk"), "CREATE TABLE Parent (Id int PRIMARY KEY) ENGINE=InnoDB");
      Scalar(Database("i6_fk"), "CREATE TABLE Child (Id int PRIMARY KEY, ParentId int, FOREIGN KEY (ParentId) REFERENCES Parent (Id)) ENGINE=InnoDB");
      Scalar(Database("i6_fk"), "INSERT INTO Parent VALUES (1)");

      var error = Assert.Throws<MySqlException>(() => Scalar(Database("i6_fk"), insert));
      Assert.Equal(skipped, new MySqlProvider(Database("i6_fk")).IsForeignKeyException(error));
    }
  }
}
