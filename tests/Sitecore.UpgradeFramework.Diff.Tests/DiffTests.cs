// The diff library (Sitecore.UpgradeFramework.Diff) as the example (examples/Diff) drives it, on the example's trees (copied to data/): item and
// file diffs, path and language filters, Upgrade.xml written and read back, and the slips S1, S2, S5.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Filters;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;
using Xunit;

public class DiffTests
{
  /// <summary>
  /// Test data sits in a "data" folder next to the test binaries, one tree per Root(side, kind):
  /// side is "source" or "target", kind is "items" or "files".
  /// </summary>
  private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

  private static string Root(string side, string kind)
  {
    return Path.Combine(Data, side, kind);
  }

  private static List<ICommand> Diff(string kind)
  {
    // Diffs the source and target tree of one kind without filters; the second TreeIterator
    // argument is true only for "items", so one helper serves both kinds of tree.
    return Program.Diff(new TreeIterator(Root("source", kind), kind == "items", new List<Filter>()),
      new TreeIterator(Root("target", kind), kind == "items", new List<Filter>()));
  }

  private static string Names(IEnumerable<ICommand> commands)
  {
    // Turns commands into a sequence of short type names, e.g. ChangeItemCommand then
    // AddFileCommand gives "ChangeItem AddFile"; order assertions compare this string.
    return string.Join(" ", commands.Select(c => c.GetType().Name.Replace("Command", "")));
  }

  private static string Xml(DiffInfo diff)
  {
    // Serializes into memory and decodes the bytes as UTF-8, so two diffs can be compared by their
    // XML text.
    using (MemoryStream stream = new MemoryStream())
    {
      diff.Serialize(stream);
      return Encoding.UTF8.GetString(stream.ToArray());
    }
  }

  private static string NewFolder()
  {
    // A GUID in "N" format makes the folder name unique, so separate tests and runs never write
    // into the same output folder.
    return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "i11-diff-" + Guid.NewGuid().ToString("N"))).FullName;
  }

  [Fact]
  public void ItemTreesGiveChangeAddAndDeleteCommands()
  {
    List<ICommand> commands = Diff("items");

    // Home changed; About's ID changed (delete + add); News only in the target; Old only in the source.
    Assert.Equal("ChangeItem DeleteItem AddItem AddItem DeleteItem", Names(commands));
    // Positions 1 and 2 are About's delete and add, which share a path and differ only in ID, so
    // those two are told apart by ItemID and the rest by ItemPath.
    Assert.Equal(new[] { "/sitecore/content/Home", "{2A000000-0000-4000-8000-0000000000A3}", "{2A000000-0000-4000-8000-0000000000A4}",
      "/sitecore/content/Home/News", "/sitecore/content/Home/Old" },
      commands.Cast<BaseItemCommand>().Select((c, i) => i == 1 || i == 2 ? c.ItemID : c.ItemPath));
    // The indexes into home.Commands follow the order asserted just below, so these casts break if
    // that order changes.
    ChangeItemCommand home = (ChangeItemCommand)commands[0];
    Assert.Equal("ChangeProperty ChangeField DeleteField AddField ChangeVersion DeleteVersion AddVersion", Names(home.Commands));
    ChangeEntry template = ((ChangePropertyCommand)home.Commands[0]).Changes.Single();
    ChangeEntry sortorder = ((ChangeFieldCommand)home.Commands[1]).Changes.Single();
    ChangeVersionCommand en1 = (ChangeVersionCommand)home.Commands[4];
    ChangeFieldCommand title = (ChangeFieldCommand)en1.Changes.Single();
    Assert.Equal("TemplateID {76036F5E-CBCE-46D1-AF0A-4143F9B557AA} {A87A00B1-E6DB-45AB-8B54-636FEC3B5523}",
      template.Name + " " + template.OldValue + " " + template.NewValue);
    // This field change sits directly under the item and has IsShared True, while the Title change
    // below sits inside a ChangeVersionCommand for en/1.
    Assert.Equal("FieldValue 100 200 True", sortorder.Name + " " + sortorder.OldValue + " " + sortorder.NewValue + " " + ((ChangeFieldCommand)home.Commands[1]).IsShared);
    Assert.Equal("en/1 Title Home>Start page", en1.Language + "/" + en1.Version + " " + title.FieldName + " " + title.Changes.Single().OldValue + ">" + title.Changes.Single().NewValue);
    Assert.Equal("__Icon home.png", ((DeleteFieldCommand)home.Commands[2]).FieldName + " " + ((DeleteFieldCommand)home.Commands[2]).OldValue);
    Assert.Equal("__Display name Start", ((AddFieldCommand)home.Commands[3]).FieldName + " " + ((AddFieldCommand)home.Commands[3]).AddedField.FieldValue);
    Assert.Equal("da/1", ((DeleteVersionCommand)home.Commands[5]).Language + "/" + ((DeleteVersionCommand)home.Commands[5]).Version);
    Assert.Equal("en/2 1", ((AddVersionCommand)home.Commands[6]).Language + "/" + ((AddVersionCommand)home.Commands[6]).Version + " " + ((AddVersionCommand)home.Commands[6]).AddedVersion.Fields.Count);
    // News's AddItem carries both versions here, since this diff has no language filter.
    Assert.Equal(2, ((AddItemCommand)commands[3]).AddedItem.Versions.Count);
    // Single() also asserts the deleted item Old had exactly one version.
    DeleteItemCommand.VersionInfo old = ((DeleteItemCommand)commands[4]).Versions.Single();
    Assert.Equal("en 1 {2A000000-0000-4000-8000-0000000000B1}", old.Language + " " + old.Version + " " + old.Revision);
  }

  [Fact]
  public void FileTreesGiveFolderAndFileCommands()
  {
    List<ICommand> commands = Diff("files");

    // readme.txt is the same on both sides.
    Assert.Equal("AddFolder AddFile DeleteFolder DeleteFile ChangeFile", Names(commands));
    // Backslashes become slashes so the expected paths hold whatever the platform's separator.
    // Folders are named by their relative path, files by the path under their folder.
    Assert.Equal("layouts layouts/page.aspx old old/obsolete.txt web.config",
      string.Join(" ", commands.Cast<BaseFileCommand>().Select(c => c.FilePath.Replace('\\', '/'))));
    ChangeFileCommand config = (ChangeFileCommand)commands[4];
    // The expected hashes are computed with the same FileUtils.GetHashCode on the files
    // themselves, so the check is that the source hash is kept as old and the target hash as new.
    Assert.Equal(FileUtils.GetHashCode(Path.Combine(Root("source", "files"), "web.config")), config.OldHashCode);
    Assert.Equal(FileUtils.GetHashCode(Path.Combine(Root("target", "files"), "web.config")), config.NewHashCode);
    Assert.Equal(FileUtils.GetHashCode(Path.Combine(Root("source", "files"), "old", "obsolete.txt")), ((DeleteFileCommand)commands[3]).HashCode);
  }

  // Filters are tried in order and the first definite answer wins: allow (Positive) keeps, deny (Negative) drops.
  [Theory]
  [InlineData("source", "items", "deny item /sitecore/content/Home/Old", "Home.item About.item")]
  [InlineData("target", "items", "allow item sitecore/content/home/news|deny item master/sitecore/content/home/*", "Home.item News.item")]
  [InlineData("source", "files", "deny file old/*", "readme.txt web.config")]
  [InlineData("target", "files", "deny file web.config", "layouts page.aspx readme.txt")]
  [InlineData("target", "files", "deny regex \\.config$", "layouts page.aspx readme.txt")]
  [InlineData("target", "files", "deny item layouts", "layouts page.aspx readme.txt web.config")]
  public void PathFiltersKeepOrDropItems(string side, string kind, string filters, string expected)
  {
    string root = Root(side, kind);
    List<Filter> list = new List<Filter>();
    // Each spec is "verb kind pattern" and specs are joined by '|'; e.g. "deny regex \\.config$"
    // splits into "deny", "regex", "\.config$".
    foreach (string[] filter in filters.Split('|').Select(f => f.Split(' ')))
    {
      // Any kind other than "item" gives FilterType.File, so "regex" yields a file filter with the
      // regex flag set. The last case, "deny item layouts" on a file tree, drops nothing.
      FilterType type = filter[1] == "item" ? FilterType.Item : FilterType.File;
      bool regex = filter[1] == "regex";
      list.Add(filter[0] == "allow" ? (Filter)new AllowFilter(root, filter[2], type, regex) : new DenyFilter(root, filter[2], type, regex));
    }
    TreeIterator iterator = new TreeIterator(root, kind == "items", list);
    List<string> names = new List<string>();
    // Next returns null once the tree is exhausted; names are item file names such as "Home.item",
    // or file and folder names.
    for (IDataItem item = iterator.Next(); item != null; item = iterator.Next())
    {
      names.Add(item.Name);
    }
    Assert.Equal(expected, string.Join(" ", names));
  }

  [Fact]
  public void ExampleWritesUpgradeXmlWithConfiguredLanguageFilter()
  {
    string output = NewFolder();

    // The arguments are source items, target items, source files, target files and the output
    // folder; 0 is the success exit code.
    Assert.Equal(0, Program.Main(new[] { Root("source", "items"), Root("target", "items"), Root("source", "files"), Root("target", "files"), output }));

    DiffInfo loaded = DiffInfo.LoadDiff(output);
    // Item commands come before file commands in the written diff.
    Assert.Equal("ChangeItem DeleteItem AddItem AddItem DeleteItem AddFolder AddFile DeleteFolder DeleteFile ChangeFile", Names(loaded.Commands));
    // App.config's LanguageFilter keeps "en": the "da" version is neither deleted from Home nor added with News.
    Assert.Equal("ChangeProperty ChangeField DeleteField AddField ChangeVersion AddVersion", Names(((ChangeItemCommand)loaded.Commands[0]).Commands));
    Assert.Equal("en", string.Join(" ", ((AddItemCommand)loaded.Commands[3]).AddedItem.Versions.Select(v => v.Language)));
  }

  [Theory]
  [InlineData(true)]
  [InlineData(false)]
  public void DiffInfoReadsBackEveryCommand(bool folder)
  {
    List<ICommand> commands = Diff("items");
    commands.AddRange(Diff("files"));
    DiffInfo diff = new DiffInfo(commands, "Title", "Read me", "tag");
    diff.SetInstallMode(InstallMode.Upgrade);
    // The reference XML is taken before either branch, and both ways of loading must reproduce it.
    string xml = Xml(diff), output = NewFolder();

    DiffInfo loaded;
    if (folder)
    {
      // Writes the diff to a folder, where the files' contents land under Files, and reads it back
      // from there.
      diff.Serialize(output);
      loaded = DiffInfo.LoadDiff(output);
      // S5: files of a loaded diff are written again from their start.
      string again = NewFolder();
      loaded.Serialize(again);
      Assert.Equal(File.ReadAllText(Path.Combine(Root("target", "files"), "web.config")), File.ReadAllText(Path.Combine(again, "Files", "web.config")));
      Assert.Equal(File.ReadAllText(Path.Combine(Root("target", "files"), "layouts", "page.aspx")), File.ReadAllText(Path.Combine(again, "Files", "layouts", "page.aspx")));
    }
    else
    {
      // Reads the diff back from the XML text alone, without a folder.
      using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
      {
        loaded = DiffInfo.LoadDiff(stream);
      }
    }

    // Every supported command name has to appear as an element, so the example trees must give at
    // least one command of each supported kind.
    Assert.All(Factory.Instance.GetSupportedCommands().Keys, name => Assert.Contains("<" + name + ">", xml));
    // The installer routes package entries by prefix: each command has its own.
    Assert.Equal(15, Factory.Instance.GetSupportedCommands().Values.Select(c => c.CommandPrefix).Distinct().Count());
    // Serializing the loaded diff gives the same XML text, so reading back loses nothing the
    // writer put out.
    Assert.Equal(xml, Xml(loaded));
    // The build date is compared to the second through the sortable "s" format.
    Assert.Equal("Title Read me tag Upgrade " + diff.BuildDate.ToString("s"),
      string.Join(" ", loaded.Title, loaded.Readme, loaded.Tag, loaded.InstallMode, loaded.BuildDate.ToString("s")));
    // S1: each item command reads back its own parent; S2: undecided flags stay undecided.
    Assert.Equal(commands.Select(c => c.Parent + " " + c.CollisionBehavior), loaded.Commands.Select(c => c.Parent + " " + c.CollisionBehavior));
  }

  [Theory]
  [InlineData(CollisionBehavior.Undefined)]
  [InlineData(CollisionBehavior.Skip)]
  [InlineData(CollisionBehavior.Force)]
  public void CollisionFlagsReadBackAsWritten(CollisionBehavior behavior)
  {
    List<ICommand> items = Diff("items"), files = Diff("files");
    ChangeItemCommand home = (ChangeItemCommand)items[0];
    // One command of several kinds: DeleteItem Old, ChangeFile web.config, AddItem News, and from
    // Home the DeleteField __Icon and the AddVersion en/2; the nested ones are serialized here as
    // top-level commands.
    ICommand[] flagged = { items[4], files[4], items[3], home.Commands[2], home.Commands[6] };
    foreach (ICommand command in flagged)
    {
      command.CollisionBehavior = behavior;
    }

    DiffInfo loaded;
    // Only the flagged commands go into the diff, so the loaded commands line up one to one with
    // them.
    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(Xml(new DiffInfo(new List<ICommand>(flagged))))))
    {
      loaded = DiffInfo.LoadDiff(stream);
    }

    Assert.Equal("DeleteItem ChangeFile AddItem DeleteField AddVersion", Names(loaded.Commands));
    // Each setting, Undefined included, must read back unchanged.
    Assert.All(loaded.Commands, command => Assert.Equal(behavior, command.CollisionBehavior));
  }
}
