// The upgrade helper (Sitecore.UpgradeFramework) and the diff installer's post step (Sitecore.UpgradeFramework.Diff.Installer) as the admin page and the conversion's package step
// call them, on the post-steps example's intranet site in the host stand-in: a package in the site's packages folder holds
// an added item, an item the site already has (a collision in Install mode) and metadata that names a post step, by
// default UPT_poststeps' PoststepsRunner.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.IO;
using Sitecore.UpgradeFramework;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Installer;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Xunit;
using InstallMode = Sitecore.UpgradeFramework.Diff.Utils.InstallMode;

public class UpgradeHelperTests
{
  /// <summary>
  /// The post step as an assembly-qualified "type, assembly" name, the form the package metadata
  /// carries.
  /// </summary>
  private const string Runner = "UPT_poststeps.PoststepsRunner, UPT_poststeps";
  /// <summary>
  /// ID of the Welcome item the package adds under Home.
  /// </summary>
  private static readonly ID Welcome = ID.Parse("{3B000000-0000-4000-8000-0000000000C1}");

  private static Database Master
  {
    // Resolved on each use, so it reflects the site that Package last rebuilt.
    get { return Factory.GetDatabase("master"); }
  }

  [Fact]
  public void PackagesAreListedAndTheirMetadataRead()
  {
    string package = Package(Runner);

    // Packages are listed by their path relative to the packages folder, with '/' separators.
    Assert.Equal(new[] { "intranet/upgrade.zip" }, UpgradeHelper.GetPackages(new DirectoryInfo(MainUtil.MapPath(UpgradeHelper.PackagesPath))).Select(p => p.Name));
    Assert.Equal(package, UpgradeHelper.GetPackagePath("intranet/upgrade"));
    // Reads the metadata/ entries that Package added to the zip.
    var metadata = UpgradeHelper.LoadMetadata(package);
    Assert.Equal(new[] { "Intranet upgrade", "Adds a welcome page.", Runner }, new[] { metadata.PackageName, metadata.Readme, metadata.PostStep });
  }

  [Fact]
  public void InstallSavesFiltersAndGroupsTheEntriesAndLinksTheLog()
  {
    var info = new PackageInstallationInfo { Action = UpgradeAction.Install, Path = Package(Runner), Mode = InstallMode.Install };
    string historyPath;
    bool hasPostAction;
    // Install returns the contingency entries and puts out the history folder path and the
    // post-action flag.
    List<ContingencyEntry> entries = UpgradeHelper.Install(info, out historyPath, out hasPostAction);

    Assert.Equal("/sitecore/content/Intranet/Home/Welcome", Master.GetItem(Welcome).Paths.FullPath);
    // The flag stays false for this package even though its metadata names a post step; the post
    // step is run separately through DiffInstaller, as the next test does.
    Assert.False(hasPostAction);
    // SaveResult writes the entries to a file under the history path and returns its path, which
    // is loaded back here.
    XElement saved = XElement.Load(UpgradeHelper.SaveResult(entries, historyPath));
    Assert.Equal(new[] { "1 Collision items Item already exists" }, saved.Elements("entry").Select(e => (string)e.Attribute("number") + " " +
      (string)e.Attribute("level") + " " + (string)e.Attribute("messagegroup") + " " + (string)e.Element("shortdescription")));
    // Only "[level=Collision]" is the level part; "ALREADY exists" still matches "Item already
    // exists", so the text match ignores case.
    Assert.Single(UpgradeHelper.GetFilteredSource(entries, "[level=Collision] ALREADY exists", "items"));
    Assert.Empty(UpgradeHelper.GetFilteredSource(entries, "[level=Error]", null));
    // The single entry is in the "items" group, so filtering on "files" leaves nothing.
    Assert.Empty(UpgradeHelper.GetFilteredSource(entries, null, "files"));
    Dictionary<string, int> levels = UpgradeHelper.GroupEntries(entries);
    // All four levels are present in this order even at zero count.
    Assert.Equal("Info 0, Warning 0, Error 0, Collision 1", string.Join(", ", levels.Select(l => l.Key + " " + l.Value)));
    Assert.Equal("items Items 1", string.Join(", ", UpgradeHelper.GroupEntriesByMessageType(entries).Values.Select(t => t.MessageType + " " + t.MessageTypeDescription + " " + t.MessageCount)));
    string header = UpgradeHelper.GetResultHeader(entries, levels, info, historyPath);
    Assert.StartsWith("Package has been installed. '1' potential problems found during installation (Info(s) : 0; Warning(s) : 0; Error(s) : 0; Collision(s) : 1; ) in 'Install' mode.", header);
    Assert.Contains("<a href='/temp/upgrade.log'", header);
    // The /temp/upgrade.log file the header links to records the installed package's path.
    Assert.Contains("Installing package: " + info.Path, File.ReadAllText(FileUtil.MapPath("/temp/upgrade.log")));
    Assert.Equal(Path.Combine(historyPath, "upgrade.log"), UpgradeHelper.GetInstallationLogFilePath(historyPath));
    Assert.Equal(Path.Combine(historyPath, "messages.xml"), UpgradeHelper.GetInstallationHistoryLogPath(historyPath));
  }

  [Fact]
  public void ThePostStepTheMetadataNamesRunsAfterInstallation()
  {
    string package = Package(Runner);
    List<ContingencyEntry> entries = Install(package);

    Assert.Equal("html", Master.GetItem("/sitecore/templates/Intranet/Document/Data/Body")["Type"]);
    string history = Path.Combine(FileUtil.MapPath("/temp"), "PostActionsHistory.log");
    // The Upgrade action runs the post step the metadata names, and the entries list, passed by
    // ref, gains its result.
    new DiffInstaller(UpgradeAction.Upgrade).ExecutePostInstallationInstructions(package, history, InstallMode.Install, UpgradeHelper.LoadMetadata(package), null, ref entries);

    Assert.Equal("Rich Text", Master.GetItem("/sitecore/templates/Intranet/Document/Data/Body")["Type"]);
    Assert.Equal("/sitecore/content/Intranet/Home/Welcome", Master.GetItem(Welcome).Paths.FullPath);
    // The installation's collision entry stays first, followed by the post step's Info entry.
    Assert.Equal(new[] { "Collision Item already exists", "Info Post step has been run" }, entries.Select(e => e.Level + " " + e.ShortDescription));
    Assert.EndsWith("Info: The post step '" + Runner + "' of the package 'upgrade' has been run." + System.Environment.NewLine, File.ReadAllText(history));
  }

  [Fact]
  public void APostStepThatCannotBeRunIsAnErrorEntryAndAPreviewRunsNone()
  {
    // A type name that can't be loaded from the assembly.
    string postStep = "UPT_poststeps.Missing, UPT_poststeps";
    string package = Package(postStep);
    List<ContingencyEntry> entries = Install(package);
    // With Preview nothing is run and no entry is added.
    new DiffInstaller(UpgradeAction.Preview).ExecutePostInstallationInstructions(package, null, InstallMode.Install, UpgradeHelper.LoadMetadata(package), null, ref entries);
    Assert.Single(entries);

    // With Upgrade the failed type load becomes an Error entry, added last.
    new DiffInstaller(UpgradeAction.Upgrade).ExecutePostInstallationInstructions(package, null, InstallMode.Install, UpgradeHelper.LoadMetadata(package), null, ref entries);

    Assert.Equal(ContingencyLevel.Error, entries.Last().Level);
    Assert.StartsWith("The post step '" + postStep + "' of the package 'upgrade' failed: Could not load type", entries.Last().LongDescription);
  }

  private static List<ContingencyEntry> Install(string package)
  {
    string historyPath;
    bool hasPostAction;
    return UpgradeHelper.Install(new PackageInstallationInfo { Action = UpgradeAction.Install, Path = package, Mode = InstallMode.Install }, out historyPath, out hasPostAction);
  }

  // The site anew and its package "intranet/upgrade.zip": a document Welcome added under Home, Home itself, and the metadata.
  private static string Package(string postStep)
  {
    // The whole site folder is deleted and refilled, so each test starts from the same site
    // whatever an earlier test installed.
    if (Directory.Exists(FileUtil.MapPath("/")))
    {
      Directory.Delete(FileUtil.MapPath("/"), true);
    }
    Program.Fill();
    Item home = Master.GetItem("/sitecore/content/Intranet/Home");
    string path = UpgradeHelper.GetPackagePath("intranet/upgrade");
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    ID document = Master.GetItem("/sitecore/templates/Intranet/Document").ID;
    // The package holds two add commands: Welcome under Home with the Document template, and Home
    // itself, which the site already has.
    InstallExample.WritePackage(new[] { AddItem(Welcome, home, "Welcome", document), AddItem(home.ID, home.Parent, "Home", Program.Folder) }, path);
    // Update mode adds entries to the zip WritePackage made; the array holds key, value pairs,
    // each written as the text of "metadata/<key>".
    using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Update))
    {
      string[] metadata = { "PackageName", "Intranet upgrade", "Readme", "Adds a welcome page.", "PostStep", postStep };
      for (int i = 0; i < metadata.Length; i += 2)
      {
        using (StreamWriter writer = new StreamWriter(zip.CreateEntry("metadata/" + metadata[i]).Open()))
        {
          writer.Write(metadata[i + 1]);
        }
      }
    }
    return path;
  }

  // The add command the diff makes of an item's serialized text (one English version).
  private static ICommand AddItem(ID id, Item parent, string name, ID template)
  {
    // The serialized item is its header fields and a blank line, then one en/1 version section
    // with a fresh revision ID.
    string text = "----item----\nversion: 1\nid: " + id + "\ndatabase: master\npath: " + parent.Paths.FullPath + "/" + name + "\nparent: " + parent.ID +
      "\nname: " + name + "\nmaster: " + ID.Null + "\ntemplate: " + template + "\ntemplatekey: \n\n----version----\nlanguage: en\nversion: 1\nrevision: " +
      ID.NewID + "\n\n";
    var item = new ContentDataItem(string.Empty, string.Empty, name + ".item", new MemoryStream(Encoding.UTF8.GetBytes(text)));
    // Diffing the item with no source side gives a single command, the add.
    return item.GenerateDiff(null, item, 1).Single();
  }
}
