// Stand-in for the CMS host's Sitecore.Install.Zip.PackageReader: reads a package zip; each zip entry is a package entry
// keyed by its name.
using System.IO;
using System.IO.Compression;
using Sitecore.Install.Framework;

namespace Sitecore.Install.Zip
{
  public class PackageReader : ISource<PackageEntry>
  {
    private readonly string path;

    public PackageReader(string path)
    {
      this.path = path;
    }

    public void Populate(ISink<PackageEntry> sink)
    {
      using (ZipArchive archive = ZipFile.OpenRead(path))
      {
        foreach (ZipArchiveEntry entry in archive.Entries)
        {
          if (entry.FullName.EndsWith("/"))
          {
            continue;
          }
          using (Stream stream = entry.Open())
          using (MemoryStream content = new MemoryStream())
          {
            stream.CopyTo(content);
            sink.Put(new PackageEntry(entry.FullName, content.ToArray()));
          }
        }
      }
    }
  }
}
