// Stand-in for the CMS host's Sitecore.Install.Framework.PackageEntry: one entry of a package, its key
// ("<prefix>/<path>"), its properties and its content.
using System.Collections.Generic;
using System.IO;

namespace Sitecore.Install.Framework
{
  public class PackageEntry
  {
    private readonly byte[] content;

    public PackageEntry(string key, byte[] content)
    {
      Key = key;
      this.content = content;
    }

    public string Key { get; }

    public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

    // A fresh stream over the content each time.
    public StreamHolder GetStream()
    {
      return new StreamHolder(new MemoryStream(content, false));
    }
  }
}
