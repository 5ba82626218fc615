/*
 * Sets up the MySQL databases the tests run against and gives the tests helpers that mirror how
 * the host uses a data provider. The constructor, run by xUnit as the collection fixture, rebuilds
 * each database from the schema and procedure scripts embedded in the provider's assembly.
 * ConnectionString and Provider then pick the database by provider type name. Create, Write,
 * Fields, TemplateRoot and Template build items, field values and template trees through the
 * provider's own public methods, so the provider under test writes the test data that the tests
 * read back.
 */
using System;
using System.IO;
using MySql.Data.MySqlClient;
using Sitecore;
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Xunit;

namespace Sitecore.Data.MySql.Tests
{
  // Creates, once per run, a database for each provider on the MariaDB of MYSQL_HOST/MYSQL_PORT (MYSQL_USER/MYSQL_PASSWORD):
  // i9_mysql5 with the tables and stored procedures, i9_mysql4 with the tables only (MySQL 4 has no procedures).
  public sealed class MySqlDatabases
  {
    /// <summary>
    /// Each part falls back to its default when the variable is unset, and SSL is switched off for
    /// the connection.
    /// </summary>
    public static readonly string Server = string.Format("Server={0};Port={1};Uid={2};Pwd={3};SslMode=None",
      Env("MYSQL_HOST", "127.0.0.1"), Env("MYSQL_PORT", "3307"), Env("MYSQL_USER", "backend"), Env("MYSQL_PASSWORD", "backend"));

    /// <summary>
    /// Each database is dropped and recreated, so a run starts empty; within the run, data stays
    /// for every test that shares the fixture.
    /// </summary>
    public MySqlDatabases()
    {
      Create("i9_mysql5", true);
      Create("i9_mysql4", false);
    }

    public static string ConnectionString(string providerType)
    {
      // Every type name other than MySql4DataProvider maps to i9_mysql5.
      return Server + ";Database=" + (providerType == "MySql4DataProvider" ? "i9_mysql4" : "i9_mysql5");
    }

    // As the host does from its config: the type by name, with the connection string.
    public static DataProvider Provider(string providerType)
    {
      // throwOnError true makes an unknown provider name throw instead of returning null; the type
      // is looked up in the Sitecore.Data.MySql assembly.
      Type type = Type.GetType("Sitecore.Data.DataProviders." + providerType + ", Sitecore.Data.MySql", true);
      // The constructor that takes the connection string alone is the one used.
      return (DataProvider)Activator.CreateInstance(type, ConnectionString(providerType));
    }

    public static readonly Language En = Language.Parse("en");
    /// <summary>
    /// A definition with null IDs, used as the parent of top-level items.
    /// </summary>
    public static readonly ItemDefinition NoParent = new ItemDefinition(ID.Null, "", ID.Null, ID.Null);

    public static ItemDefinition Create(DataProvider provider, string name, ID templateID, ItemDefinition parent)
    {
      ID id = ID.NewID;
      // Returns the definition read back from the provider, so the caller sees what was stored.
      provider.CreateItem(id, name, templateID, parent, new CallContext());
      return provider.GetItemDefinition(id, new CallContext());
    }

    // Writes (or, for a null value, removes) fields of one version through SaveItem.
    public static void Write(DataProvider provider, ItemDefinition item, Language language, int version, params object[] fieldValues)
    {
      ItemChanges changes = new ItemChanges();
      // fieldValues alternates field ID and value: (TitleID, "x", BodyID, null) gives two changes.
      for (int i = 0; i < fieldValues.Length; i += 2)
      {
        // The last argument flags removal exactly when the value is null.
        changes.FieldChanges.Add(new FieldChange((ID)fieldValues[i], language, Version.Parse(version), (string)fieldValues[i + 1], fieldValues[i + 1] == null));
      }
      provider.SaveItem(item, changes, new CallContext());
    }

    public static FieldList Fields(DataProvider provider, ItemDefinition item, Language language, int version)
    {
      return provider.GetItemFields(item, new VersionUri(language, Version.Parse(version)), new CallContext());
    }

    // The item the templates lie under.
    public static ItemDefinition TemplateRoot(DataProvider provider)
    {
      // Created only if absent, since the databases keep their data between the tests of a run.
      if (provider.GetItemDefinition(ItemIDs.TemplateRoot, new CallContext()) == null)
      {
        provider.CreateItem(ItemIDs.TemplateRoot, "templates", ID.Null, NoParent, new CallContext());
      }
      return provider.GetItemDefinition(ItemIDs.TemplateRoot, new CallContext());
    }

    // A template item with one section and the given fields (name, shared, unversioned, ...): its ID, then the fields'.
    public static ID[] Template(DataProvider provider, string name, ItemDefinition parent, params object[] fields)
    {
      ItemDefinition template = Create(provider, name, TemplateIDs.Template, parent);
      ItemDefinition section = Create(provider, "Data", TemplateIDs.TemplateSection, template);
      // Three arguments per field, so 9 arguments give 4 IDs: the template's and three fields'.
      ID[] ids = new ID[1 + fields.Length / 3];
      ids[0] = template.ID;
      for (int i = 0; i < fields.Length; i += 3)
      {
        ItemDefinition field = Create(provider, (string)fields[i], TemplateIDs.TemplateField, section);
        // Each field item stores its type, its shared and unversioned flags as "1" or "0", and a
        // title, all on version 1 in English.
        Write(provider, field, En, 1, TemplateFieldIDs.Type, "text", TemplateFieldIDs.Shared, (bool)fields[i + 1] ? "1" : "0",
          TemplateFieldIDs.Unversioned, (bool)fields[i + 2] ? "1" : "0", TemplateFieldIDs.Title, "Title of " + fields[i]);
        // i steps by 3, so the field at i=3 lands in ids[2].
        ids[1 + i / 3] = field.ID;
      }
      return ids;
    }

    private static void Create(string database, bool procedures)
    {
      using (MySqlConnection connection = new MySqlConnection(Server))
      {
        connection.Open();
        // Dropped and created in one command; utf8mb4 lets the tables hold any Unicode text.
        new MySqlCommand("DROP DATABASE IF EXISTS " + database + "; CREATE DATABASE " + database + " CHARACTER SET utf8mb4", connection).ExecuteNonQuery();
        // Switching to the new database makes the scripts below run inside it.
        connection.ChangeDatabase(database);
        // MySqlScript runs the file as separate statements, split on its delimiter.
        new MySqlScript(connection, Script("schema.sql")).Execute();
        if (procedures)
        {
          new MySqlScript(connection, Script("procedures.sql")).Execute();
        }
      }
    }

    private static string Script(string name)
    {
      // Reads an embedded resource of the provider's assembly, named with the Sitecore.Data.MySql
      // prefix.
      using (Stream stream = typeof(Sitecore.Data.IDTables.MySqlIDTable).Assembly.GetManifestResourceStream("Sitecore.Data.MySql." + name))
      {
        return new StreamReader(stream).ReadToEnd();
      }
    }

    private static string Env(string name, string defaultValue)
    {
      return Environment.GetEnvironmentVariable(name) ?? defaultValue;
    }
  }

  /// <summary>
  /// Test classes marked with this collection name share one fixture instance, and xUnit runs the
  /// tests of one collection one at a time.
  /// </summary>
  [CollectionDefinition("MySQL")]
  public class MySqlCollection : ICollectionFixture<MySqlDatabases>
  {
  }
}
