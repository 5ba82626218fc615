// Does the CMS host's part for the upgrade post-steps (UPT_poststeps) and no more: fills the stand-in's master and core databases
// (SQLite files of the config) with an intranet site whose templates, slideshow, roles and property keys the steps look
// for, creates PoststepsRunner by reflection as the package installer does, calls RunPostStep(), then prints the items,
// the recycle bin, the role memberships, the property keys and the update log.
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Intranet;

public static class Program
{
  public static readonly ID OldMediaRoot = ID.Parse("{A5DD97C0-974C-4AE8-9479-816EABEAAE06}");
  public static readonly ID MaxWidth = ID.Parse("{71D1898B-CDB3-4EEA-B4F9-C5977D1CB44A}");
  public static readonly ID MaxHeight = ID.Parse("{FC30ADEC-8CF1-4E4D-95CC-C33DBFF6B9AB}");
  public static readonly ID Duration = ID.Parse("{D4009B3E-EF70-4627-9BD7-0D4C463543F0}");
  /// <summary>
  /// These six IDs are new in each process, since static initialisation runs once per run.
  /// </summary>
  public static readonly ID MediaImage = ID.NewID, MediaRoot = ID.NewID, Folder = ID.NewID, Image = ID.NewID, SlideshowImage = ID.NewID, Sunrise = ID.NewID;
  private static readonly Language En = Language.Parse("en");
  /// <summary>
  /// Set in Fill before its first Add; Add, Save and Template all go through it.
  /// </summary>
  private static DataProvider provider;

  public static void Main()
  {
    // LogFile names one file per day, so without this removal an earlier run's log of the same day
    // would still be there when Print reads it.
    if (Directory.Exists(Path.Combine(Settings.DataFolder, "logs")))
    {
      Directory.Delete(Path.Combine(Settings.DataFolder, "logs"), true);
    }
    // Order matters: the post-step needs the filled databases, and Print reads what it changed.
    Fill();
    RunPostStep();
    Print();
  }

  // As the host's installer runs a package's post-step: the type by name, created by reflection, RunPostStep() called.
  public static void RunPostStep()
  {
    Type type = Type.GetType("UPT_poststeps.PoststepsRunner, UPT_poststeps", true);
    // The nonPublic flag allows a non-public parameterless constructor. An exception thrown inside
    // RunPostStep reaches the caller wrapped in a TargetInvocationException.
    type.GetMethod("RunPostStep").Invoke(Activator.CreateInstance(type, true), null);
  }

  // Creates master and core anew from the migrate tool's SQLite scripts and fills them.
  public static void Fill()
  {
    Directory.CreateDirectory(Settings.DataFolder);
    // master is made as the content database and core as the security one, which holds the aspnet
    // and RolesInRoles tables that Execute writes to.
    new SQLiteProvider(ConnectionString("master")).Init(true, DatabaseType.CMS);
    new SQLiteProvider(ConnectionString("core")).Init(true, DatabaseType.Security);
    // The items below go through master's first configured data provider, not straight to SQLite.
    provider = Factory.GetDatabase("master").GetDataProviders()[0];

    ID sitecore = Add(ID.NewID, ID.Null, "sitecore", Folder);
    ID templates = Add(ID.NewID, sitecore, "templates", Folder);
    ID system = Add(ID.NewID, Add(ID.NewID, templates, "System", Folder), "Templates", Folder);
    // The Template field template is built with its Type and Shared fields, using the field IDs as
    // item IDs. Both are shared, and Type gives each field's type.
    ID fieldSection = Add(ID.NewID, Add(TemplateIDs.TemplateField, system, "Template field", TemplateIDs.Template), "Data", TemplateIDs.TemplateSection);
    Add(TemplateFieldIDs.Type, fieldSection, "Type", TemplateIDs.TemplateField, TemplateFieldIDs.Type, "Single-Line Text", TemplateFieldIDs.Shared, "1");
    Add(TemplateFieldIDs.Shared, fieldSection, "Shared", TemplateIDs.TemplateField, TemplateFieldIDs.Type, "Checkbox", TemplateFieldIDs.Shared, "1");

    ID intranet = Add(ID.NewID, templates, "Intranet", Folder);
    ID standardValues = ID.NewID;
    // Fields come as name, ID, type triples, for example "MaxWidth", MaxWidth, "text".
    Template(IntranetTemplateIDs.SlideShow, intranet, "Intranet.Slideshow", "MaxWidth", MaxWidth, "text", "MaxHeight", MaxHeight, "text",
      "Duration", Duration, "memo", "MediaRoot", MediaRoot, "reference");
    // The template's standard values field points at the item made at 308 under the template,
    // which holds the defaults 500, 350 and 3.
    Save(IntranetTemplateIDs.SlideShow, FieldIDs.StandardValues, standardValues.ToString());
    Add(standardValues, IntranetTemplateIDs.SlideShow, "__Standard Values", IntranetTemplateIDs.SlideShow, MaxWidth, "500", MaxHeight, "350", Duration, "3");
    Template(SlideshowImage, intranet, "Slideshow image", "MediaImage", MediaImage, "image");
    Template(ID.NewID, intranet, "Document", "Body", ID.NewID, "html", "Link", ID.NewID, "link", "Category", ID.NewID, "lookup",
      "Tags", ID.NewID, "tree list", "Kind", ID.NewID, "valuelookup", "Summary", ID.NewID, "Html", "Related", ID.NewID, "tree");
    Template(ID.NewID, Add(ID.NewID, templates, "Modules", Folder), "Event", "Activity", ID.NewID, "activity type", "Author", ID.NewID, "authorlookup",
      "Audience", ID.NewID, "Target groups", "Where", ID.NewID, "location", "Language", ID.NewID, "languagelookup", "See also", ID.NewID, "refersto");
    ID branches = Add(ID.NewID, Add(ID.NewID, templates, "Branches", Folder), "Intranet", Folder);
    // A branch with a $name item carries its own values (400, 350, 5), unlike the standard values.
    Add(ID.NewID, Add(ID.NewID, branches, "Intranet.Slideshow", Folder), "$name", IntranetTemplateIDs.SlideShow, MaxWidth, "400", MaxHeight, "350", Duration, "5");

    ID media = Add(ID.NewID, sitecore, "media library", Folder);
    // New media path media library/Intranet/Slideshows/Gallery; the old one is Slideshow
    // images/Gallery under OldMediaRoot, holding sunrise.
    ID galleryMedia = Add(ID.NewID, Add(ID.NewID, Add(ID.NewID, media, "Intranet", Folder), "Slideshows", Folder), "Gallery", Folder);
    ID logo = Add(ID.NewID, Add(ID.NewID, media, "Images", Folder), "logo", Image);
    ID sunrise = Add(Sunrise, Add(ID.NewID, Add(OldMediaRoot, media, "Slideshow images", Folder), "Gallery", Folder), "sunrise", Image);

    ID home = Add(ID.NewID, Add(ID.NewID, Add(ID.NewID, sitecore, "content", Folder), "Intranet", Folder), "Home", Folder);
    // The slideshow's MediaRoot field holds the new gallery folder's ID.
    ID gallery = Add(ID.NewID, Add(ID.NewID, home, "News", Folder), "Gallery", IntranetTemplateIDs.SlideShow, MediaRoot, galleryMedia.ToString());
    ID pictures = Add(ID.NewID, gallery, "slideshow", Folder);
    // The three pictures cover an image under the old media root, one elsewhere (logo) and an
    // empty value.
    Add(ID.NewID, pictures, "Picture 1", SlideshowImage, MediaImage, "<image mediaid=\"" + sunrise + "\" />");
    Add(ID.NewID, pictures, "Picture 2", SlideshowImage, MediaImage, "<image mediaid=\"" + logo + "\" />");
    Add(ID.NewID, pictures, "Picture 3", SlideshowImage, MediaImage, "");

    string guid = "_ABCDEF01_1111_2222_3333_444455556666";
    // Keys embed a user name before the guid text: john, mary, ann, ghost. Users made at 341 are
    // john, mary and ann (in two domains), but no ghost. Portal.Theme carries no user.
    foreach (string key in new[] { "PortalPersonalization_1A2B3C4D_1111_2222_3333_444455556666/john" + guid + "/FrameworkPersonalizationData",
      "mary" + guid + "_Portal.Layout", "ann" + guid + "_Portal.Layout", "ghost" + guid + "_Portal.Layout", "Portal.Theme" })
    {
      provider.SetProperty(key, "value of " + key, new CallContext());
    }

    // Inserts give values by position, so they must match the column order of the core schema;
    // Guid.Empty is the application ID for every row.
    Execute("INSERT INTO aspnet_Applications VALUES ('sitecore', 'sitecore', @p0, NULL)", Guid.Empty);
    foreach (string role in new[] { @"sitecore\Sitecore Client Page Editor Only", @"extranet\Employee", @"extranet\Manager" })
    {
      Execute("INSERT INTO aspnet_Roles VALUES (@p0, @p1, @p2, @p3, NULL)", Guid.Empty, Guid.NewGuid(), role, role.ToLowerInvariant());
    }
    foreach (string user in new[] { @"extranet\john", @"sitecore\mary", @"default\ann", @"extranet\ann" })
    {
      Execute("INSERT INTO aspnet_Users VALUES (@p0, @p1, @p2, @p3, NULL, 0, @p4)", Guid.Empty, Guid.NewGuid(), user, user.ToLowerInvariant(), DateTime.UtcNow);
    }
    foreach (string member in new[] { @"extranet\Employee", @"extranet\Manager" })
    {
      Execute("INSERT INTO RolesInRoles VALUES (@p0, @p1, @p2, 'sitecore', @p3)", Guid.NewGuid(), member, @"sitecore\Sitecore Client Page Editor Only", DateTime.UtcNow);
    }
  }

  public static void Print()
  {
    Database master = Factory.GetDatabase("master");
    Console.WriteLine("Items of master:");
    PrintTree(master.GetRootItem());
    Console.WriteLine("Recycle bin of master:");
    // The recycle bin is read from master's Archive table, one original location per row.
    Query("master", "SELECT OriginalLocation FROM Archive ORDER BY OriginalLocation");
    Console.WriteLine("Roles and their member roles in core:");
    // group_concat joins the member names with ", ". IFNULL turns a role with no members into e.g.
    // "extranet\Employee  members: ".
    Query("core", "SELECT RoleName || '  members: ' || IFNULL((SELECT group_concat(MemberRoleName, ', ') FROM RolesInRoles WHERE TargetRoleName = RoleName), '') FROM aspnet_Roles ORDER BY RoleName");
    Console.WriteLine("Property keys of master:");
    // An empty prefix lists every property key.
    master.DataManager.GetPropertyKeys(string.Empty).ForEach(key => Console.WriteLine("  " + key));
    Console.WriteLine("Update log " + LogFile + ":");
    Console.WriteLine(ReadLog());
  }

  public static string LogFile
  {
    // The date is taken from DateTime.Now on each call, so a run crossing midnight names another
    // file.
    get { return Path.Combine(Settings.DataFolder, "logs", "update." + DateTime.Now.ToString("yyyyMMdd") + ".txt"); }
  }

  // The log as written so far (the logger keeps the file open).
  public static string ReadLog()
  {
    // FileShare.ReadWrite allows the open while another handle has the file open for writing; a
    // read-only share would be refused.
    using (StreamReader reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
    {
      return reader.ReadToEnd();
    }
  }

  // Each item's path and its own field values, by field name where its template names the field.
  private static void PrintTree(Item item)
  {
    // Only values stored on the item itself are listed; a field whose template gives no name (null
    // or empty) is shown by its ID.
    Console.WriteLine("  " + item.Paths.FullPath + string.Concat(item.InnerData.Fields.Select(f => "  " + (item.Fields[f.Key.ToString()].Name is string name && name != "" ? name : f.Key.ToString()) + "=" + f.Value)));
    foreach (Item child in item.Children)
    {
      PrintTree(child);
    }
  }

  /// <summary>
  /// fields is a list of name, ID, type triples put into a single Data section; a count that is not
  /// a multiple of three throws.
  /// </summary>
  private static ID Template(ID id, ID parent, string name, params object[] fields)
  {
    Add(id, parent, name, TemplateIDs.Template);
    ID section = Add(ID.NewID, id, "Data", TemplateIDs.TemplateSection);
    for (int i = 0; i < fields.Length; i += 3)
    {
      Add((ID)fields[i + 1], section, (string)fields[i], TemplateIDs.TemplateField, TemplateFieldIDs.Type, fields[i + 2]);
    }
    return id;
  }

  // Creates an item through the data provider, with field values given as field ID, value pairs (language en, version 1).
  private static ID Add(ID id, ID parent, string name, ID template, params object[] fields)
  {
    // Only the parent ID of the definition is filled; the new item goes under it.
    provider.CreateItem(id, name, template, new ItemDefinition(parent, string.Empty, ID.Null, ID.Null), new CallContext());
    Save(id, fields);
    return id;
  }

  /// <summary>
  /// Pairs of field ID and value, all in en version 1; with no pairs, SaveItem still runs with
  /// empty changes.
  /// </summary>
  private static void Save(ID id, params object[] fields)
  {
    ItemChanges changes = new ItemChanges();
    for (int i = 0; i < fields.Length; i += 2)
    {
      changes.FieldChanges.Add(new FieldChange((ID)fields[i], En, Sitecore.Data.Version.Parse(1), (string)fields[i + 1], false));
    }
    provider.SaveItem(provider.GetItemDefinition(id, new CallContext()), changes, new CallContext());
  }

  // The connection string with |DataDirectory| (the program's folder) written out.
  public static string ConnectionString(string name)
  {
    // The base directory gets exactly one trailing slash, e.g. "/app/" stays "/app/".
    return ConfigurationManager.ConnectionStrings[name].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
  }

  private static void Execute(string sql, params object[] values)
  {
    // Each call opens its own connection to core; values bind to @p0, @p1 and so on in order.
    using (SQLiteConnection connection = new SQLiteConnection(ConnectionString("core")))
    using (SQLiteCommand command = new SQLiteCommand(sql, connection))
    {
      connection.Open();
      for (int i = 0; i < values.Length; i++)
      {
        command.Parameters.AddWithValue("@p" + i, values[i]);
      }
      command.ExecuteNonQuery();
    }
  }

  private static void Query(string database, string sql)
  {
    using (SQLiteConnection connection = new SQLiteConnection(ConnectionString(database)))
    using (SQLiteCommand command = new SQLiteCommand(sql, connection))
    {
      connection.Open();
      using (SQLiteDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          // Prints the first column of each row as text.
          Console.WriteLine("  " + reader.GetString(0));
        }
      }
    }
  }
}
