// Does the CMS host's part for the MySQL data provider (Sitecore.Data.MySql) and no more: creates the provider and the IDTable from their
// type names with the connection string, calls each job's overrides and prints what each call returned.
// Usage: MySqlDataProviderExample.exe [MySql5DataProvider|MySql4DataProvider]
// Settings: MYSQL_HOST (127.0.0.1), MYSQL_PORT (3307), MYSQL_USER/MYSQL_PASSWORD (backend), MYSQL_DATABASE (i9_example),
// which is dropped and created anew with sql/schema.sql (and, for MySql5, sql/procedures.sql).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Sitecore;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.IDTables;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Workflows;

public static class Program
{
  public static void Main(string[] args)
  {
    string providerType = args.Length > 0 ? args[0] : "MySql5DataProvider";
    string server = string.Format("Server={0};Port={1};Uid={2};Pwd={3};SslMode=None", Env("MYSQL_HOST", "127.0.0.1"),
      Env("MYSQL_PORT", "3307"), Env("MYSQL_USER", "backend"), Env("MYSQL_PASSWORD", "backend"));
    string database = Env("MYSQL_DATABASE", "i9_example");
    CreateDatabase(server, database, providerType != "MySql4DataProvider");
    string connection = server + ";Database=" + database;

    // With throwOnError true, an unknown type or assembly throws instead of returning null; the
    // provider is built through a constructor that takes the connection string.
    DataProvider provider = (DataProvider)Activator.CreateInstance(
      Type.GetType("Sitecore.Data.DataProviders." + providerType + ", Sitecore.Data.MySql", true), connection);
    CallContext context = new CallContext();
    Language en = Language.Parse("en");
    Sitecore.Data.Version v1 = Sitecore.Data.Version.Parse(1);
    // An empty definition whose ID is ID.Null, passed as the parent for root items (templates,
    // home) and as the copy target at 57.
    ItemDefinition none = new ItemDefinition(ID.Null, "", ID.Null, ID.Null);

    Console.WriteLine("Items");
    // Only templates has a fixed ID; the others are new on each run, which suits the database
    // being recreated at 28.
    ID templates = ItemIDs.TemplateRoot, template = ID.NewID, section = ID.NewID, title = ID.NewID, home = ID.NewID, page = ID.NewID;
    Show("CreateItem templates", provider.CreateItem(templates, "templates", ID.Null, none, context));
    // The template chain (templates, then Page, then section Data, then field Title) is built
    // top-down, because each parent's definition is read from the provider after that parent has
    // been created.
    Show("CreateItem Page (template)", provider.CreateItem(template, "Page", TemplateIDs.Template, provider.GetItemDefinition(templates, context), context));
    Show("CreateItem Data (section)", provider.CreateItem(section, "Data", TemplateIDs.TemplateSection, provider.GetItemDefinition(template, context), context));
    Show("CreateItem Title (field)", provider.CreateItem(title, "Title", TemplateIDs.TemplateField, provider.GetItemDefinition(section, context), context));
    Show("CreateItem home", provider.CreateItem(home, "home", template, none, context));
    Show("CreateItem page", provider.CreateItem(page, "page", template, provider.GetItemDefinition(home, context), context));
    ItemDefinition item = provider.GetItemDefinition(page, context);
    Show("GetItemDefinition page", item.Name + " " + item.TemplateID);
    ItemChanges rename = new ItemChanges();
    rename.SetPropertyValue("name", "about");
    Show("SaveItem (name about)", provider.SaveItem(item, rename, context));
    // The definition is read again after the rename so later calls work with the stored state, not
    // the one read at 46.
    item = provider.GetItemDefinition(page, context);
    Show("GetParentID about", provider.GetParentID(item, context));
    Show("GetChildIDs home", provider.GetChildIDs(provider.GetItemDefinition(home, context), context));
    // The path /home/about resolves only because home was created at the root and page was renamed
    // to about at 50.
    Show("ResolvePath /home/about", provider.ResolvePath("/home/about", context));
    Show("SelectSingleID //about", provider.SelectSingleID("//about", context));
    ID copy = ID.NewID;
    Show("CopyItem about -> /copy", provider.CopyItem(item, none, "copy", copy, context));
    Show("MoveItem copy -> /home", provider.MoveItem(provider.GetItemDefinition(copy, context), provider.GetItemDefinition(home, context), context));
    Show("GetChildIDs home", provider.GetChildIDs(provider.GetItemDefinition(home, context), context));
    Show("DeleteItem copy", provider.DeleteItem(provider.GetItemDefinition(copy, context), context));
    Show("GetItemDefinition copy", provider.GetItemDefinition(copy, context));

    Console.WriteLine("Fields and versions");
    Show("SaveItem Title field: type, unversioned", provider.SaveItem(provider.GetItemDefinition(title, context),
      Changes(en, v1, TemplateFieldIDs.Type, "text", TemplateFieldIDs.Unversioned, "1"), context));
    Show("SaveItem about: title, icon", provider.SaveItem(item, Changes(en, v1, title, "About us", FieldIDs.Icon, "about.png"), context));
    Show("AddVersion about en 1", provider.AddVersion(item, new VersionUri(en, v1), context));
    Show("GetItemVersions about", provider.GetItemVersions(item, context).Select(v => v.Language + "#" + v.Version));
    Show("RemoveVersion about en 1", provider.RemoveVersion(item, new VersionUri(en, v1), context));
    Show("GetItemVersions about", provider.GetItemVersions(item, context).Select(v => v.Language + "#" + v.Version));
    // Version 2 is read after AddVersion and RemoveVersion of version 1, to show which fields that
    // version carries.
    Show("GetItemFields about en 2", provider.GetItemFields(item, new VersionUri(en, Sitecore.Data.Version.Parse(2)), context).Select(f => f.Key + "=" + f.Value));

    Console.WriteLine("Templates");
    Sitecore.Data.Templates.Template page1 = provider.GetTemplates(context)[template];
    Show("GetTemplates Page", page1.FullName + ": " + string.Join(", ", page1.GetFields(true).Select(f => f.Section.Name + "/" + f.Name + " " + f.Type + (f.IsUnversioned ? " unversioned" : ""))));

    Console.WriteLine("Properties");
    // user.a is set twice to show an overwrite. The bool of RemoveProperty selects an exact key
    // (false) or a prefix (true). GetProperty user.b at 85 shows whether b went with the prefix
    // removal.
    Show("SetProperty user.a 1", provider.SetProperty("user.a", "1", context));
    Show("SetProperty user.a 2", provider.SetProperty("user.a", "2", context));
    Show("SetProperty user.b 3", provider.SetProperty("user.b", "3", context));
    Show("GetProperty user.a", provider.GetProperty("user.a", context));
    Show("RemoveProperty user.a", provider.RemoveProperty("user.a", false, context));
    Show("GetProperty user.a", provider.GetProperty("user.a", context));
    Show("RemoveProperty user. (prefix)", provider.RemoveProperty("user.", true, context));
    Show("GetProperty user.b", provider.GetProperty("user.b", context));

    Console.WriteLine("Publish queue and workflow");
    DateTime now = DateTime.Now;
    // Worked times for now = 12:00: home is queued at 11:50 and about at 12:00. The read at 91
    // spans 11:55 to 12:01, and the cleanup at 92 reaches up to 11:55. The read at 93 then spans
    // 11:00 to 12:01.
    Show("AddToPublishQueue home", provider.AddToPublishQueue(home, "Saved", now.AddMinutes(-10), context));
    Show("AddToPublishQueue about", provider.AddToPublishQueue(page, "Saved", now, context));
    Show("GetPublishQueue last 5 minutes", provider.GetPublishQueue(now.AddMinutes(-5), now.AddMinutes(1), context));
    Show("CleanupPublishQueue up to 5 minutes ago", provider.CleanupPublishQueue(now.AddMinutes(-5), context));
    Show("GetPublishQueue last hour", provider.GetPublishQueue(now.AddHours(-1), now.AddMinutes(1), context));
    string state = ID.NewID.ToString();
    // A random state is written into version 2's workflow state field. The query at 96 passes that
    // same state with a workflow ID that is new here.
    provider.SaveItem(item, Changes(en, Sitecore.Data.Version.Parse(2), FieldIDs.WorkflowState, state), context);
    Show("GetItemsInWorkflowState", provider.GetItemsInWorkflowState(new WorkflowInfo(ID.NewID.ToString(), state), context).Select(u => u.ItemID + " " + u.Language + "#" + u.Version));

    Console.WriteLine("IDTable");
    IDTableProvider idTable = (IDTableProvider)Activator.CreateInstance(Type.GetType("Sitecore.Data.IDTables.MySqlIDTable, Sitecore.Data.MySql", true), connection, "500KB");
    // The entry holds prefix import, key page-17, the ID page, the parent home and empty custom
    // data. GetKeys at 102 looks it up by prefix and ID.
    idTable.Add(new IDTableEntry("import", "page-17", page, home, ""));
    Show("Add import/page-17; GetID", idTable.GetID("import", "page-17").ID);
    Show("GetKeys import " + page, idTable.GetKeys("import", page).Select(e => e.Key));
    idTable.Remove("import", "page-17");
    Show("Remove; GetID", idTable.GetID("import", "page-17"));
  }

  /// <summary>
  /// fieldValues alternates field ID and string value, all for one language and version. An odd
  /// count throws at fieldValues[i + 1], and values of other types fail the casts.
  /// </summary>
  private static ItemChanges Changes(Language language, Sitecore.Data.Version version, params object[] fieldValues)
  {
    ItemChanges changes = new ItemChanges();
    for (int i = 0; i < fieldValues.Length; i += 2)
    {
      changes.FieldChanges.Add(new FieldChange((ID)fieldValues[i], language, version, (string)fieldValues[i + 1], false));
    }
    return changes;
  }

  /// <summary>
  /// A string is printed as is even though it is IEnumerable. Any other sequence is printed as "[a,
  /// b]", so an empty list shows "[]", and null shows "null".
  /// </summary>
  private static void Show(string call, object result)
  {
    IEnumerable list = result as IEnumerable;
    Console.WriteLine("  {0}: {1}", call, result == null ? "null" : result is string || list == null ? result : "[" + string.Join(", ", list.Cast<object>()) + "]");
  }

  private static void CreateDatabase(string server, string database, bool procedures)
  {
    using (MySqlConnection connection = new MySqlConnection(server))
    {
      connection.Open();
      // The name is written into the statement between backticks. utf8mb4 is the character set for
      // the new database.
      new MySqlCommand("DROP DATABASE IF EXISTS `" + database + "`; CREATE DATABASE `" + database + "` CHARACTER SET utf8mb4", connection).ExecuteNonQuery();
      connection.ChangeDatabase(database);
      foreach (string script in procedures ? new[] { "schema.sql", "procedures.sql" } : new[] { "schema.sql" })
      {
        // The scripts are embedded resources of the provider's assembly, reached through
        // MySqlIDTable. schema.sql runs before procedures.sql, and MySqlScript runs each file's
        // many statements in one call.
        using (Stream stream = typeof(MySqlIDTable).Assembly.GetManifestResourceStream("Sitecore.Data.MySql." + script))
        {
          new MySqlScript(connection, new StreamReader(stream).ReadToEnd()).Execute();
        }
      }
    }
  }

  private static string Env(string name, string defaultValue)
  {
    return Environment.GetEnvironmentVariable(name) ?? defaultValue;
  }
}
