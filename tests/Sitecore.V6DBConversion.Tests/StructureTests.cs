/*
 * Tests the structure conversion on the old database of each vendor: the local SQLite file, SQL
 * Server and Oracle. Each test selects databases through the select page, runs the conversion page
 * and checks its progress text. A successful run is then checked against a dump of /sitecore
 * written by the site and against the blob's chunks read with the vendor's own client. Every test
 * rebuilds the databases in a finally block, whether it passes or fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Oracle.DataAccess.Client;
using Xunit;

namespace Sitecore.V6DBConversion.Tests
{
  /// <summary>Convert structure through its page on the old databases of each vendor of the stand-in site (databases.sh).</summary>
  [Collection("site")]
  public class StructureTests
  {
    private const string Root = "/sitecore/admin/upgrade/";
    /// <summary>
    /// The SQL Server port comes from the environment, with 14330 as the default.
    /// </summary>
    private static readonly string SqlServer = "Data Source=127.0.0.1," + (Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330") +
      ";Initial Catalog=conversion_sqlserver;User ID=sa;Password=sa";
    private readonly Site site;

    public StructureTests(Site site)
    {
      this.site = site;
    }

    [Theory]
    [InlineData("master")]
    [InlineData("sqlserver")]
    [InlineData("oracle")]
    public void Convert_structure_gives_an_old_database_the_v6_tables_with_its_items_values_and_blob(string database)
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      try
      {
        PagesTests.Select(browser, name => name == database, "rbnManualConversion");
        // The trailing space stops one database name from matching as the prefix of a longer one.
        Assert.Contains("will be converted: " + database + " ", browser.Get("ConvertStructure.aspx").Text);
        // Posting only returns a page with the run's iframe; the run itself is fetched on the next
        // line.
        Assert.Contains("<iframe", browser.Post("ConvertStructure.aspx", "btnConvert", "Convert").Body);

        string run = browser.Get("ConvertStructure.aspx?action=Convert").Text;

        Assert.Matches("Converting database '" + database + "' .*Deleting temporary tables\\.\\.\\. .*Done\\.", run);
        Assert.DoesNotContain("##Error", run);
        // A second visit finds nothing to convert, so the database is marked as converted.
        Assert.Contains("There is nothing to convert", browser.Get("ConvertStructure.aspx").Text);
        Assert.Contains(database + " Converted Content", PagesTests.Rows(browser.Get("SelectDatabases.aspx")).Select(r => r.Description));
        // the item calls of the stand-in read the items and values back (CreateDump); the blob value names its chunks in Blobs
        string[] dump = Dump(browser, database);
        // Finds the blob ID in the dump as the value following the Image item's ID and the Blob
        // field item's ID. Its value is not known beforehand.
        string blobId = Regex.Match(string.Join("\n", dump), "\\{7D8E9F0A-1B2C-4D3E-8F4A-5B6C7D8E9F09\\} \\{6C7D8E9F-0A1B-4C2D-9E3F-4A5B6C7D8E08\\} ([0-9a-f-]{36})").Groups[1].Value;
        // The blob ID is replaced with "<blob>", and both lists are sorted ordinally so the dump
        // order does not matter.
        Assert.Equal(Expected.OrderBy(l => l, StringComparer.Ordinal), dump.Select(l => l.Replace(blobId, "<blob>")).OrderBy(l => l, StringComparer.Ordinal));
        // The blob's joined chunks must equal the ASCII text "1\n2\n…200000\n".
        Assert.Equal(Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(1, 200000).Select(i => i + "\n"))), Blob(database, Guid.Parse(blobId)));
      }
      finally
      {
        // The class has no Dispose, so each test rebuilds the databases here.
        site.Reset();
      }
    }

    [Fact]
    public void A_failing_script_is_reported_and_ends_the_run()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      try
      {
        // Drops a table the conversion needs, so the SQL Server run fails part way.
        using (var connection = new SqlConnection(SqlServer))
        using (var command = new SqlCommand("DROP TABLE [VersionedFields]", connection))
        {
          connection.Open();
          command.ExecuteNonQuery();
        }
        // Both server databases are selected; SQL Server is converted first here.
        PagesTests.Select(browser, name => name == "sqlserver" || name == "oracle", "rbnManualConversion");

        string run = browser.Get("ConvertStructure.aspx?action=Convert").Text;

        Assert.Contains("Converting database 'sqlserver' Converting tables & copying item data... ##Error: Failed to upgrade the database.", run);
        // The failure ends the whole run, so Oracle is never started.
        Assert.DoesNotContain("'oracle'", run);
        Assert.DoesNotContain("Done.", run);
      }
      finally
      {
        site.Reset();
      }
    }

    private static readonly string[] Expected =
    {
      "{B2F3C1D4-8E6A-4F1B-9C2D-7A5E3F1B0C11} name sitecore",
      "{B2F3C1D4-8E6A-4F1B-9C2D-7A5E3F1B0C11} template {A87A00B1-E6DB-45AB-8B54-636FEC3B5523}",
      "{1C9B0E6F-2D4A-4E8B-9F31-5A7C2E8D4B01} name content",
      "{1C9B0E6F-2D4A-4E8B-9F31-5A7C2E8D4B01} template {A87A00B1-E6DB-45AB-8B54-636FEC3B5523}",
      "{4F2E8A1B-6C3D-4A5E-8B7F-9D0C1E2F3A04} name Home",
      "{4F2E8A1B-6C3D-4A5E-8B7F-9D0C1E2F3A04} template {3F8A9C2D-1B4E-4D6F-A7C8-0E9B2D5F6A05}",
      "{4F2E8A1B-6C3D-4A5E-8B7F-9D0C1E2F3A04} {2A1B3C4D-5E6F-4A7B-8C9D-0E1F2A3B4C06} Welcome",
      "{4F2E8A1B-6C3D-4A5E-8B7F-9D0C1E2F3A04} {8E9F0A1B-2C3D-4E4F-9A5B-6C7D8E9F0A12} Unversioned+text",
      "{4F2E8A1B-6C3D-4A5E-8B7F-9D0C1E2F3A04} {5B6C7D8E-9F0A-4B1C-8D2E-3F4A5B6C7D07} Hello+5.x",
      "{7D8E9F0A-1B2C-4D3E-8F4A-5B6C7D8E9F09} name Image",
      "{7D8E9F0A-1B2C-4D3E-8F4A-5B6C7D8E9F09} template {3F8A9C2D-1B4E-4D6F-A7C8-0E9B2D5F6A05}",
      "{7D8E9F0A-1B2C-4D3E-8F4A-5B6C7D8E9F09} {6C7D8E9F-0A1B-4C2D-9E3F-4A5B6C7D8E08} <blob>",
      "{6C7D8E9F-0A1B-4C2D-9E3F-4A5B6C7D8E08} name Blob",
      "{6C7D8E9F-0A1B-4C2D-9E3F-4A5B6C7D8E08} template {455A3E98-A627-4B40-8035-E683A0331AC7}",
      "{6C7D8E9F-0A1B-4C2D-9E3F-4A5B6C7D8E08} {AB162CC0-DC80-4ABF-8871-998EE5D7BA32} attachment",
      "{663EDEB2-9C25-4A76-BF47-28BA531F7EA8} name Exclude+subitems",
      "{663EDEB2-9C25-4A76-BF47-28BA531F7EA8} template {455A3E98-A627-4B40-8035-E683A0331AC7}",
      "{663EDEB2-9C25-4A76-BF47-28BA531F7EA8} {AB162CC0-DC80-4ABF-8871-998EE5D7BA32} Checkbox",
      "{17000000-0000-0000-0000-000000000010} name templates",
      "{17000000-0000-0000-0000-000000000010} template {A87A00B1-E6DB-45AB-8B54-636FEC3B5523}",
      "{142E84FE-8FAC-4258-83E4-1775A7E1C8C4} name Template",
      "{142E84FE-8FAC-4258-83E4-1775A7E1C8C4} template {142E84FE-8FAC-4258-83E4-1775A7E1C8C4}",
      "{A87A00B1-E6DB-45AB-8B54-636FEC3B5523} name Folder",
      "{A87A00B1-E6DB-45AB-8B54-636FEC3B5523} template {142E84FE-8FAC-4258-83E4-1775A7E1C8C4}"
    };

    // The item dump of /sitecore that the CreateDump page writes.
    private static string[] Dump(Browser browser, string database)
    {
      // The file on disk that matches the "/App_Data/…" name posted on the next lines.
      string file = Path.Combine(Site.Folder, "site/App_Data/" + database + ".dump");
      browser.Get("CreateDump.aspx");
      browser.Post("CreateDump.aspx", "lstDatabase", database, "txtFileName", "/App_Data/" + database + ".dump", "txtItemPath", "/sitecore", "btnGo", "Create");
      return File.ReadAllLines(file);
    }

    // The chunks of the blob in order, joined, through the vendor's client.
    private static byte[] Blob(string database, Guid blobId)
    {
      // Chooses the connection by database name: master is the site's SQLite file, sqlserver uses
      // the SqlServer string, and anything else uses Oracle.
      IDbConnection connection = database == "master" ? new SQLiteConnection("Data Source=" + Path.Combine(Site.Folder, "site/App_Data/master.db")) :
        database == "sqlserver" ? (IDbConnection)new SqlConnection(SqlServer) : new OracleConnection("Data Source=conversion;User Id=cms5;Password=cms5");
      string sql = database == "oracle" ? "SELECT \"Data\" FROM \"Blobs\" WHERE \"BlobId\" = :id ORDER BY \"Index\"" : "SELECT [Data] FROM [Blobs] WHERE [BlobId] = @id ORDER BY [Index]";
      // For Oracle the ID is passed as the hex of Guid.ToByteArray, which puts the first three
      // groups' bytes in reverse order. For example, {00112233-4455-6677-…} starts
      // "3322110055447766".
      object id = database != "oracle" ? (object)blobId : string.Concat(blobId.ToByteArray().Select(b => b.ToString("X2")));
      var data = new List<byte>();
      using (connection)
      using (IDbCommand command = connection.CreateCommand())
      {
        connection.Open();
        command.CommandText = sql;
        IDbDataParameter parameter = command.CreateParameter();
        parameter.ParameterName = database == "oracle" ? ":id" : "@id";
        parameter.Value = id;
        command.Parameters.Add(parameter);
        using (IDataReader reader = command.ExecuteReader())
          while (reader.Read())
            data.AddRange((byte[])reader.GetValue(0));
      }
      return data.ToArray();
    }
  }
}
