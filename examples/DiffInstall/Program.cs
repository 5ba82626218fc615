// Does a caller's part for the diff installer (Sitecore.UpgradeFramework.Diff.Installer) and the upgrade helper (Sitecore.UpgradeFramework) and no more: reads a diff as the diff
// example (examples/Diff) writes it (DiffInfo.LoadDiff), packs its commands into a package zip (one entry per top-level
// command, keyed "<command prefix>/<entity path>", file contents inline; the diff folder's name as the package's name) in the
// site's packages folder, and does the host's upgrade page's part: finds the package there, reads its metadata and installs
// it with UpgradeHelper.Install: a preview, then the upgrade (its entries saved with SaveResult), then a preview again. Prints
// what the page shows of each (entries, counts, filtered entries, header and log link), the items and the site's files.
// First it makes the site the package is for, as the CMS host holds it: the stand-in's master database (a SQLite file of
// DiffInstallExample.exe.config) with the diff's source items and the templates they name, and the site's folder
// (appSetting WebRoot) with the source files.
// Usage: DiffInstallExample.exe <diff folder> <source items> <source files> [Upgrade|Install]
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.Items;
using Sitecore.Data.Serialization.ObjectModel;
using Sitecore.Globalization;
using Sitecore.Install.Metadata;
using Sitecore.IO;
using Sitecore.UpgradeFramework;
using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;

public static class InstallExample
{
  // The diff example's templates (its items name them) and their fields: name, ID, shared.
  public static readonly ID Page = ID.Parse("{76036F5E-CBCE-46D1-AF0A-4143F9B557AA}");
  public static readonly ID StartPage = ID.Parse("{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}");
  public static readonly ID Content = ID.Parse("{0DE95AE4-41AB-4D01-9EB0-67441B7C2450}");
  private static readonly object[] Fields = { "Title", "{75577384-3C97-45DA-A847-81B00500E250}", false, "Text", "{A60ACD61-A6DB-4182-8329-C957982CEC74}", false,
    "__Sortorder", "{BA3F86A2-4A1C-4D78-B63D-91C2779C1B5E}", true, "__Icon", "{06D5295C-ED2F-4A54-9BF2-26228D113318}", true,
    "__Display name", "{B5E02AD9-D56F-4DCA-8F58-3F5D2F0BD5F2}", true };

  public static int Main(string[] args)
  {
    if (args.Length < 3)
    {
      Console.WriteLine("Usage: DiffInstallExample.exe <diff folder> <source items> <source files> [Upgrade|Install]");
      return 1;
    }
    InstallMode mode = (InstallMode)Enum.Parse(typeof(InstallMode), args.Length > 3 ? args[3] : "Upgrade", true);
    CreateSite(args[1], args[2]);
    string package = UpgradeHelper.GetPackagePath("example");
    Directory.CreateDirectory(Path.GetDirectoryName(package));
    WritePackage(DiffInfo.LoadDiff(args[0]).Commands, package);
    using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Update))
    using (StreamWriter writer = new StreamWriter(zip.CreateEntry("metadata/PackageName").Open()))
    {
      writer.Write(Path.GetFileName(Path.GetFullPath(args[0]).TrimEnd('/', '\\')));
    }

    // The host's upgrade page: the packages of its folder, the one chosen by name, its metadata, a preview, then the upgrade.
    var packages = UpgradeHelper.GetPackages(new DirectoryInfo(MainUtil.MapPath(UpgradeHelper.PackagesPath)));
    foreach (var found in packages)
    {
      Console.WriteLine("Package found: {0} ({1})", found.Name, found.Path);
    }
    package = UpgradeHelper.GetPackagePath(packages[0].Name);
    MetadataView metadata = UpgradeHelper.LoadMetadata(package);
    Console.WriteLine("Metadata: name '{0}', readme '{1}', post step '{2}'", metadata.PackageName, metadata.Readme, metadata.PostStep);
    bool hasPostAction;
    string historyPath;
    var info = new PackageInstallationInfo { Action = UpgradeAction.Preview, Path = package, Mode = mode };
    List<ContingencyEntry> entries = UpgradeHelper.Install(info, out historyPath, out hasPostAction);
    Console.WriteLine("Preview of {0} in {1} mode: {2} entries", package, mode, entries.Count);
    PrintPage(entries, info, historyPath);
    info.Action = UpgradeAction.Upgrade;
    entries = UpgradeHelper.Install(info, out historyPath, out hasPostAction);
    Console.WriteLine("Upgrade: {0} entries, post action: {1}, history: {2}", entries.Count, hasPostAction, historyPath);
    PrintPage(entries, info, historyPath);
    string saved = UpgradeHelper.SaveResult(entries, historyPath);
    Console.WriteLine("Saved to {0}:{1}{2}", saved, Environment.NewLine, File.ReadAllText(saved));
    info.Action = UpgradeAction.Preview;
    entries = UpgradeHelper.Install(info, out historyPath, out hasPostAction);
    Console.WriteLine("Preview of the same package again: {0} entries", entries.Count);
    PrintPage(entries, info, historyPath);
    Console.WriteLine("Items of master:");
    PrintTree(Factory.GetDatabase("master").GetItem(Content));
    Console.WriteLine("Files of the site " + FileUtil.MapPath("/") + ":");
    foreach (string file in Directory.GetFiles(FileUtil.MapPath("/"), "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
    {
      Console.WriteLine("  " + file.Substring(FileUtil.MapPath("/").Length));
    }
    return 0;
  }

  // A package entry per command: "<command prefix>/<entity path>" holding the command's XML, its files inline.
  public static void WritePackage(IEnumerable<ICommand> commands, string path)
  {
    File.Delete(path);
    using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
    {
      foreach (ICommand command in commands)
      {
        using (Stream entry = zip.CreateEntry(command.CommandPrefix + "/" + command.EntityPath).Open())
        using (XmlWriter writer = XmlWriter.Create(entry))
        {
          SerializationCommandFactory.SerializeCommand(command, writer, SerializationCommandFactory.GetSerializationContext());
        }
      }
    }
  }

  // The host's part: master anew with /sitecore/content, the templates (Start page based on Page) and the .item files below
  // the items root; the site's folder anew with the files below the files root.
  public static void CreateSite(string itemsRoot, string filesRoot)
  {
    Directory.CreateDirectory(Settings.DataFolder);
    new SQLiteProvider(ConfigurationManager.ConnectionStrings["master"].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.BaseDirectory))
      .Init(true, DatabaseType.CMS);
    Database master = Factory.GetDatabase("master");
    master.Engines.TemplateEngine.Reset();
    DataProvider provider = master.GetDataProviders()[0];
    ID sitecore = Add(provider, ID.NewID, ID.Null, "sitecore", TemplateIDs.Folder);
    Add(provider, Content, sitecore, "content", TemplateIDs.Folder);
    ID templates = Add(provider, ID.NewID, sitecore, "templates", TemplateIDs.Folder);
    ID section = Add(provider, ID.NewID, Add(provider, Page, templates, "Page", TemplateIDs.Template), "Data", TemplateIDs.TemplateSection);
    for (int i = 0; i < Fields.Length; i += 3)
    {
      Edit(master.GetItem(Add(provider, ID.Parse((string)Fields[i + 1]), section, (string)Fields[i], TemplateIDs.TemplateField)),
        TemplateFieldIDs.Shared, (bool)Fields[i + 2] ? "1" : "0");
    }
    Edit(master.GetItem(Add(provider, StartPage, templates, "Start page", TemplateIDs.Template)), FieldIDs.BaseTemplate, Page.ToString());
    foreach (string file in Directory.GetFiles(itemsRoot, "*.item", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
    {
      SyncItem item;
      using (StreamReader reader = new StreamReader(file))
      {
        item = SyncItem.ReadItem(new Tokenizer(reader));
      }
      Item created = master.GetItem(Add(provider, ID.Parse(item.ID), ID.Parse(item.ParentID), item.Name, ID.Parse(item.TemplateID)));
      item.SharedFields.ForEach(field => Edit(created, ID.Parse(field.FieldID), field.FieldValue));
      foreach (SyncVersion version in item.Versions)
      {
        Item itemVersion = master.GetItem(created.ID, Language.Parse(version.Language), Sitecore.Data.Version.Parse(version.Version));
        version.Fields.ForEach(field => Edit(itemVersion, ID.Parse(field.FieldID), field.FieldValue));
        Edit(itemVersion, FieldIDs.Revision, version.Revision);
      }
    }

    string site = FileUtil.MapPath("/");
    if (Directory.Exists(site))
    {
      Directory.Delete(site, true);
    }
    foreach (string file in Directory.GetFiles(filesRoot, "*", SearchOption.AllDirectories))
    {
      string target = Path.Combine(site, file.Substring(filesRoot.TrimEnd('/', '\\').Length + 1));
      Directory.CreateDirectory(Path.GetDirectoryName(target));
      File.Copy(file, target);
    }
  }

  public static void Print(IEnumerable<ContingencyEntry> entries)
  {
    foreach (ContingencyEntry entry in entries.OrderBy(e => e.Number))
    {
      Console.WriteLine("  {0}. {1} [{2}] {3}: {4} ({5}, behaviour {6})", entry.Number, entry.Level, entry.Database, entry.ShortDescription,
        entry.LongDescription, entry.CommandKey, entry.Behavior);
    }
  }

  // What the upgrade page shows of the entries: each of them, their counts by level and by message type, those a search text
  // and a message type or a level filter, and the header, whose links post back to the page the host runs it on.
  private static void PrintPage(List<ContingencyEntry> entries, PackageInstallationInfo info, string historyPath)
  {
    Print(entries);
    Dictionary<string, int> levels = UpgradeHelper.GroupEntries(entries);
    Console.WriteLine("  By level: " + string.Join(", ", levels.Select(l => l.Key + " " + l.Value)));
    Console.WriteLine("  By message type: " + string.Join(", ", UpgradeHelper.GroupEntriesByMessageType(entries).Values.Select(t => t.MessageType + " (" + t.MessageTypeDescription + ") " + t.MessageCount)));
    Console.WriteLine("  Search 'already exists' in message type 'items':");
    Print(UpgradeHelper.GetFilteredSource(entries, "already exists", "items"));
    Console.WriteLine("  Search '[level=Collision] version':");
    Print(UpgradeHelper.GetFilteredSource(entries, "[level=Collision] version", null));
    HttpContext.Current = PageRequest();
    Console.WriteLine("  Header: " + UpgradeHelper.GetResultHeader(entries, levels, info, historyPath));
    HttpContext.Current = null;
    Console.WriteLine("  Log link: " + UpgradeHelper.GetLogLink());
  }

  // The request of the host's upgrade page, the page its handler. Under Mono, System.Web outside a web server takes over the
  // program's configuration: the program's own is given back.
  private static HttpContext PageRequest()
  {
    FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
    object programConfig = configSystem.GetValue(null);
    var page = new System.Web.UI.Page { ID = "UpgradePage" };
    var context = new HttpContext(new HttpRequest(string.Empty, "http://localhost/sitecore/admin/upgrade.aspx", string.Empty), new HttpResponse(TextWriter.Null)) { Handler = page };
    configSystem.SetValue(null, programConfig);
    return context;
  }

  // Each item's path and template, and its own field values per version, by field name.
  private static void PrintTree(Item item)
  {
    Console.WriteLine("  {0}  template {1}", item.Paths.FullPath, item.TemplateID);
    foreach (Item version in item.Versions.GetVersions(true))
    {
      Console.WriteLine("    {0}#{1}:{2}", version.Language, version.Version,
        string.Concat(version.Fields.Where(f => f.GetValue(false, false) != null).Select(f => " " + (f.Name != "" ? f.Name : f.ID.ToString()) + "=" + f.Value)));
    }
    foreach (Item child in item.Children)
    {
      PrintTree(child);
    }
  }

  private static ID Add(DataProvider provider, ID id, ID parent, string name, ID template)
  {
    provider.CreateItem(id, name, template, new ItemDefinition(parent, string.Empty, ID.Null, ID.Null), new CallContext());
    return id;
  }

  private static void Edit(Item item, ID fieldID, string value)
  {
    item.Editing.BeginEdit();
    item[fieldID] = value;
    item.Editing.EndEdit();
  }
}
