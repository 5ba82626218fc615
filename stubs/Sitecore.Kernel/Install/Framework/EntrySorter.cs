// Stand-in for the CMS host's Sitecore.Install.Framework.EntrySorter: reads all entries of a source and hands them to a
// sink in the order of their sorting keys. The key of an entry comes from the provider added for its prefix, else it is
// the prefix and the rest of the entry key.
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.Install.Framework
{
  public class EntrySorter : ISource<PackageEntry>, ISink<PackageEntry>
  {
    private static readonly Dictionary<string, ISortingKeyProvider> providers = new Dictionary<string, ISortingKeyProvider>();
    private readonly ISource<PackageEntry> source;
    private readonly List<PackageEntry> entries = new List<PackageEntry>();

    public EntrySorter(ISource<PackageEntry> source)
    {
      this.source = source;
    }

    public static void AddKeyProvider(string prefix, ISortingKeyProvider provider)
    {
      lock (providers)
      {
        providers[prefix] = provider;
      }
    }

    public void Initialize(IProcessingContext context)
    {
    }

    public void Populate(ISink<PackageEntry> sink)
    {
      entries.Clear();
      source.Populate(this);
      foreach (PackageEntry entry in entries.OrderBy(e => GetKey(e.Key)).ToList())
      {
        sink.Put(entry);
      }
    }

    void ISink<PackageEntry>.Put(PackageEntry entry)
    {
      entries.Add(entry);
    }

    void ISink<PackageEntry>.Flush()
    {
    }

    void ISink<PackageEntry>.Finish()
    {
    }

    private static SortingKey GetKey(string key)
    {
      int separator = key.IndexOf(Constants.KeySeparator);
      string prefix = separator < 0 ? key : key.Substring(0, separator);
      ISortingKeyProvider provider;
      lock (providers)
      {
        providers.TryGetValue(prefix, out provider);
      }
      return provider != null ? provider.GetKey(key) : new SortingKey(prefix, separator < 0 ? string.Empty : key.Substring(separator + 1));
    }
  }
}
