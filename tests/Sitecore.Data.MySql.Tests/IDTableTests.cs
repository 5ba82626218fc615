/*
 * Round-trips one IDTable entry through MySqlIDTable. One instance writes the entry and a second
 * reads, looks up and removes it. A third, fresh instance confirms the removal reached the
 * database.
 */
using Sitecore.Data.IDTables;
using Xunit;
using static Sitecore.Data.MySql.Tests.MySqlDatabases;

namespace Sitecore.Data.MySql.Tests
{
  // The IDTable as the host's IDTable facade drives it, created from its config with connection string and cache size.
  [Collection("MySQL")]
  public class IDTableTests
  {
    [Fact]
    public void AddGetKeysRemove()
    {
      string connection = ConnectionString("MySql5DataProvider");
      ID id = ID.NewID, parentID = ID.NewID;
      // The write goes through its own instance, so the reads below use a different instance than
      // the one that wrote.
      new MySqlIDTable(connection, "1MB").Add(new IDTableEntry("import", "key1", id, parentID, "data"));

      MySqlIDTable table = new MySqlIDTable(connection, "1MB");
      IDTableEntry entry = table.GetID("import", "key1");
      Assert.Equal(new object[] { id, parentID, "data" }, new object[] { entry.ID, entry.ParentID, entry.CustomData });
      // The prefix is part of the lookup: the same key under another prefix finds nothing.
      Assert.Null(table.GetID("other", "key1"));
      IDTableEntry key = Assert.Single(table.GetKeys("import", id));
      Assert.Equal("key1", key.Key);

      table.Remove("import", "key1");
      Assert.Null(table.GetID("import", "key1"));
      // A fresh instance also finds nothing, so the removal is in the table itself.
      Assert.Null(new MySqlIDTable(connection, "1MB").GetID("import", "key1"));
      Assert.Empty(table.GetKeys("import", id));
    }
  }
}
