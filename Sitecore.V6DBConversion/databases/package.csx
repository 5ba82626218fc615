// Makes the stand-in site's update package, site/sitecore/admin/Packages/upgrade.update (the file web.config's
// DBCT.UpgradePackageFileName names), from the diff databases/package/Upgrade.xml (Sitecore.UpgradeFramework.Diff's DiffInfo): a zip entry
// "<command prefix>/<entity path>" with each command's XML, and the metadata entries "metadata/PackageName",
// "metadata/Readme" and "metadata/PostStep" (UPT_poststeps' runner). Run by databases.sh with Mono's C# shell, in this folder's parent.
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Commands;

var diff = DiffInfo.LoadDiff("databases/package");
var path = "site/sitecore/admin/Packages/upgrade.update";
var folder = Directory.CreateDirectory(Path.GetDirectoryName(path));
File.Delete(path);
using (var zip = ZipFile.Open(path, ZipArchiveMode.Create)) {
  foreach (var command in diff.Commands) {
    using (var entry = zip.CreateEntry(command.CommandPrefix + "/" + command.EntityPath).Open())
    using (var writer = XmlWriter.Create(entry))
      SerializationCommandFactory.SerializeCommand(command, writer, SerializationCommandFactory.GetSerializationContext());
  }
  var metadata = new Dictionary<string, string> { { "PackageName", diff.Title }, { "Readme", diff.Readme }, { "PostStep", "UPT_poststeps.PoststepsRunner, UPT_poststeps" } };
  foreach (var pair in metadata) {
    using (var entry = new StreamWriter(zip.CreateEntry("metadata/" + pair.Key).Open(), new UTF8Encoding(false)))
      entry.Write(pair.Value);
  }
}
