// The diff installer (Sitecore.UpgradeFramework.Diff.Installer) as its callers run it: the install example's site (the diff example's source trees in the
// stand-in's master database and the site's folder) and a package of the diff between the example's trees, installed with
// new DiffInstaller(action).InstallPackage: upgrade, collisions in each install mode and by the command's flag, preview
// and the choices passed back, the post step's failure, and problems reported as entries.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.IO;
using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Filters;
using Sitecore.UpgradeFramework.Diff.Installer;
using Sitecore.UpgradeFramework.Diff.Installer.Exceptions;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;
using Xunit;

public class InstallerTests
{
  private static readonly ID Home = ID.Parse("{110D559F-DEA5-42EA-9C1C-8A5DF7E70EF9}");
  private static readonly ID News = ID.Parse("{2A000000-0000-4000-8000-0000000000A2}");
  private static readonly ID About = ID.Parse("{2A000000-0000-4000-8000-0000000000A3}");
  private static readonly ID Old = ID.Parse("{2A000000-0000-4000-8000-0000000000A1}");
  private static readonly ID TitleField = ID.Parse("{75577384-3C97-45DA-A847-81B00500E250}");
  private static readonly string Diff = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "diff");

  private static Database Master
  {
    get { return Factory.GetDatabase("master"); }
  }

  // The example's site anew, then the package of the trees' diff, its commands reversed (the installer sorts them).
  private static string Package(Action<List<ICommand>> change = null)
  {
    InstallExample.CreateSite(Path.Combine(Diff, "source", "items"), Path.Combine(Diff, "source", "files"));
    List<ICommand> commands = new List<ICommand>();
    foreach (string kind in new[] { "items", "files" })
    {
      commands.AddRange(Program.Diff(new TreeIterator(Path.Combine(Diff, "source", kind), kind == "items", new List<Filter>()),
        new TreeIterator(Path.Combine(Diff, "target", kind), kind == "items", new List<Filter>())));
    }
    change?.Invoke(commands);
    commands.Reverse();
    string package = Path.Combine(Settings.DataFolder, "test.zip");
    InstallExample.WritePackage(commands, package);
    return package;
  }

  private static List<ContingencyEntry> Install(UpgradeAction action, string package, InstallMode mode, List<ContingencyEntry> entries = null)
  {
    bool hasPostAction;
    string historyPath;
    return new DiffInstaller(action).InstallPackage(package, mode, entries, out hasPostAction, out historyPath);
  }

  private static string Site(string path)
  {
    return FileUtil.MapPath(path);
  }

  private static void Edit(Item item, ID fieldID, string value)
  {
    item.Editing.BeginEdit();
    item[fieldID] = value;
    item.Editing.EndEdit();
  }

  private static string Title(ID itemID)
  {
    return Master.GetItem(itemID, Language.Parse("en"), Sitecore.Data.Version.First)[TitleField];
  }

  // Every row of master's tables and every file of the site.
  private static string Snapshot()
  {
    StringBuilder text = new StringBuilder();
    foreach (string table in new[] { "Items", "SharedFields", "UnversionedFields", "VersionedFields", "Archive" })
    {
      Sql("SELECT * FROM " + table + " ORDER BY 1", reader =>
      {
        for (int i = 0; i < reader.FieldCount; i++)
        {
          text.Append(reader.GetValue(i) is byte[] bytes ? Convert.ToBase64String(bytes) : reader.GetValue(i)).Append('|');
        }
        text.AppendLine();
      });
    }
    foreach (string file in Directory.GetFiles(Site("/"), "*", SearchOption.AllDirectories).OrderBy(f => f))
    {
      text.AppendLine(file + " " + File.ReadAllText(file));
    }
    return text.ToString();
  }

  private static void Sql(string sql, Action<SQLiteDataReader> row, params object[] values)
  {
    string connection = ConfigurationManager.ConnectionStrings["master"].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.BaseDirectory);
    using (SQLiteConnection sqlite = new SQLiteConnection(connection))
    using (SQLiteCommand command = new SQLiteCommand(sql, sqlite))
    {
      sqlite.Open();
      for (int i = 0; i < values.Length; i++)
      {
        command.Parameters.AddWithValue("@p" + i, values[i]);
      }
      using (SQLiteDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          row(reader);
        }
      }
    }
  }

  private static string Log()
  {
    using (StreamReader reader = new StreamReader(new FileStream(Path.Combine(Settings.DataFolder, "logs", "upgrade.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
    {
      return reader.ReadToEnd();
    }
  }

  [Fact]
  public void UpgradeAppliesItemsFilesAndFolders()
  {
    string package = Package();

    bool hasPostAction;
    string historyPath;
    List<ContingencyEntry> entries = new DiffInstaller(UpgradeAction.Upgrade).InstallPackage(package, InstallMode.Upgrade, null, out hasPostAction, out historyPath);

    // In the sorted order nothing collides: the file is deleted before its folder, parents come before children.
    Assert.Empty(entries);
    Item home = Master.GetItem(Home);
    Assert.Equal(InstallExample.StartPage, home.TemplateID);
    Assert.Equal("en#1 Start page|en#2 Start page, second version", string.Join("|", home.Versions.GetVersions(true).Select(v => v.Language + "#" + v.Version + " " + v["Title"])));
    Assert.Equal("200 Start ", home["__Sortorder"] + " " + home["__Display name"] + " " + home["__Icon"]);
    Assert.Equal("News", Title(News));
    Assert.Equal("{2A000000-0000-4000-8000-0000000000A4}", Master.GetItem("/sitecore/content/Home/About").ID.ToString());
    Assert.Null(Master.GetItem(Old));
    Assert.Null(Master.GetItem(About));
    Assert.Equal("<%@ Page %>", File.ReadAllText(Site("layouts/page.aspx")).Trim());
    Assert.Equal("<configuration><appSettings /></configuration>", File.ReadAllText(Site("web.config")).Trim());
    // The folder goes in the post step; the file deleted before it is kept in the history folder.
    Assert.True(hasPostAction);
    Assert.False(Directory.Exists(Site("old")));
    Assert.Equal("obsolete", File.ReadAllText(Path.Combine(historyPath, "deleted", "old", "obsolete.txt")).Trim());
  }

  // One command renames Home, then changes its template: the template change keeps the new name.
  [Fact]
  public void RenameThenTemplateChangeOfOneItemBothApply()
  {
    string package = Package(commands => commands.OfType<ChangeItemCommand>().Single(c => c.ItemID == Home.ToString())
      .Commands.OfType<ChangePropertyCommand>().Single().Changes.Insert(0, new ChangeEntry("Name", "Home", "Start")));

    Install(UpgradeAction.Upgrade, package, InstallMode.Upgrade);
    Item home = Master.GetItem(Home);
    Assert.Equal("Start " + InstallExample.StartPage, home.Name + " " + home.TemplateID);
  }

  // The site changed since the package was made: News exists, Home's title is edited, layouts/page.aspx differs, Old has a
  // child and About a referrer. Upgrade overwrites, Install keeps; a delete command flagged to skip skips either way.
  [Theory]
  [InlineData(InstallMode.Upgrade, false)]
  [InlineData(InstallMode.Install, false)]
  [InlineData(InstallMode.Upgrade, true)]
  public void CollisionsFollowTheInstallModeOrTheCommandsFlag(InstallMode mode, bool skipOld)
  {
    string package = Package(commands => commands.OfType<DeleteItemCommand>().Single(c => c.ItemID == Old.ToString()).CollisionBehavior =
      skipOld ? CollisionBehavior.Skip : CollisionBehavior.Undefined);
    DataProvider provider = Master.GetDataProviders()[0];
    provider.CreateItem(News, "News", InstallExample.Page, new ItemDefinition(Home, "Home", ID.Null, ID.Null), new CallContext());
    Edit(Master.GetItem(Home), TitleField, "Edited");
    provider.CreateItem(ID.NewID, "Child", InstallExample.Page, new ItemDefinition(Old, "Old", ID.Null, ID.Null), new CallContext());
    Sql("INSERT INTO Links VALUES (@p0, 'master', @p1, 'en', 1, @p0, 'master', @p2, 'en', '/sitecore/content/Home/About', 1)", r => { },
      Guid.NewGuid(), Home.Guid, About.Guid);
    Directory.CreateDirectory(Site("layouts"));
    File.WriteAllText(Site("layouts/page.aspx"), "edited");

    List<ContingencyEntry> entries = Install(UpgradeAction.Upgrade, package, mode);

    bool overwrite = mode == InstallMode.Upgrade;
    Assert.Equal(new[] { "Field has been modified", "File already exists", "Item already exists", "Item has children", "Item is referred to" },
      entries.Select(e => e.ShortDescription).OrderBy(d => d));
    Assert.All(entries, e => Assert.Equal(overwrite && !(skipOld && e.CommandKey.StartsWith(Old.ToString().ToLower())) ? CollisionBehavior.Overwrite : CollisionBehavior.Keep, e.Behavior));
    Assert.Equal(overwrite ? "Start page" : "Edited", Title(Home));
    Assert.Equal(overwrite ? "News" : "", Title(News));
    Assert.Equal(overwrite ? "<%@ Page %>" : "edited", File.ReadAllText(Site("layouts/page.aspx")).Trim());
    Assert.Equal(overwrite && !skipOld, Master.GetItem(Old) == null);
    Assert.Equal(overwrite, Master.GetItem(About) == null);
    // The log has a line for each entry.
    Assert.All(entries, e => Assert.Contains(e.LongDescription, Log()));
  }

  [Fact]
  public void PreviewChangesNothingAndTheChoicesMadeOnItsEntriesApply()
  {
    string package = Package();
    Edit(Master.GetItem(Home), TitleField, "Edited");
    Item home = Master.GetItem(Home);
    home.Editing.BeginEdit();
    home.TemplateID = Sitecore.TemplateIDs.Template;
    home.Editing.EndEdit();
    string before = Snapshot();

    List<ContingencyEntry> entries = Install(UpgradeAction.Preview, package, InstallMode.Upgrade);

    Assert.Equal(before, Snapshot());
    Assert.Equal(new[] { "Field has been modified", "Template has been changed" }, entries.Select(e => e.ShortDescription).OrderBy(d => d));
    Assert.All(entries, e => Assert.Equal(CollisionBehavior.Overwrite, e.Behavior));
    entries.ForEach(e => e.Behavior = CollisionBehavior.Skip);

    List<ContingencyEntry> result = Install(UpgradeAction.Upgrade, package, InstallMode.Upgrade, entries);

    Assert.Equal(entries.OrderBy(e => e.Number).Select(e => e.Number + " " + e.CommandKey), result.OrderBy(e => e.Number).Select(e => e.Number + " " + e.CommandKey));
    Assert.All(result, e => Assert.Equal(CollisionBehavior.Skip, e.Behavior));
    Assert.Equal("Edited", Title(Home));
    Assert.Equal(Sitecore.TemplateIDs.Template, Master.GetItem(Home).TemplateID);
    Assert.Equal("News", Title(News));
  }

  // A file for bin waits for the post step; where it can't be copied (a file stands where its folder goes), the step writes
  // what is left into a batch file.
  [Fact]
  public void PostStepFailureLeavesABatchFileOfWhatIsLeft()
  {
    string files = Directory.CreateDirectory(Path.Combine(Settings.DataFolder, "bin-tree", "bin", "sub")).Parent.Parent.FullName;
    File.WriteAllText(Path.Combine(files, "bin", "sub", "x.dll"), "binary");
    string package = Package(commands => commands.Add(new AddFileCommand(new FileSystemDataItem(files, Path.Combine("bin", "sub"), "x.dll"))));
    Directory.CreateDirectory(Site("bin"));
    File.WriteAllText(Site("bin/sub"), "a file");

    PostStepInstallerException error = Assert.Throws<PostStepInstallerException>(() => Install(UpgradeAction.Upgrade, package, InstallMode.Upgrade));

    string[] batch = File.ReadAllLines(error.ProcessBatchPath);
    Assert.Equal(2, batch.Length);
    Assert.Contains(Site("bin/sub/x.dll"), batch[0]);
    Assert.Contains(Site("old"), batch[1]);
    Assert.True(Directory.Exists(Site("old")));
    Assert.True(File.Exists(Site("layouts/page.aspx")));
    Assert.StartsWith(error.HistoryPath, error.ProcessBatchPath);
  }

  // An entry that is no command, and a changed item the site lacks, are reported; its added children get the parent's path.
  [Fact]
  public void ProblemsBecomeEntries()
  {
    string package = Package();
    using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Update))
    using (StreamWriter writer = new StreamWriter(zip.CreateEntry("changeditems/master/broken_{0}").Open()))
    {
      writer.Write("<changeItemCommand><collisionbehavior>");
    }
    Master.GetItem(Home).Delete();

    List<ContingencyEntry> entries = Install(UpgradeAction.Upgrade, package, InstallMode.Upgrade);

    Assert.Equal(new[] { "Warning Parent not found", "Warning Parent not found", "Collision Item not found", "Error Installation error" },
      entries.OrderBy(e => e.Number).Select(e => e.Level + " " + e.ShortDescription));
    Assert.Equal("News", Master.GetItem("/sitecore/content/Home/News")["Title"]);
  }
}
