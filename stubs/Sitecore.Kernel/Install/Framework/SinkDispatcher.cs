// Stand-in for the CMS host's Sitecore.Install.Framework.SinkDispatcher: hands each entry to the sink added for its key's
// prefix (the part before the first KeySeparator); an entry no sink takes is passed over.
using System.Collections.Generic;

namespace Sitecore.Install.Framework
{
  public class SinkDispatcher : ISink<PackageEntry>
  {
    private readonly Dictionary<string, ISink<PackageEntry>> sinks = new Dictionary<string, ISink<PackageEntry>>();

    public void AddSink(string prefix, ISink<PackageEntry> sink)
    {
      sinks[prefix] = sink;
    }

    public void Initialize(IProcessingContext context)
    {
    }

    public void Put(PackageEntry entry)
    {
      ISink<PackageEntry> sink;
      if (sinks.TryGetValue(entry.Key.Split(Constants.KeySeparator)[0], out sink))
      {
        sink.Put(entry);
      }
    }

    public void Flush()
    {
      foreach (ISink<PackageEntry> sink in sinks.Values)
      {
        sink.Flush();
      }
    }

    public void Finish()
    {
      foreach (ISink<PackageEntry> sink in sinks.Values)
      {
        sink.Finish();
      }
    }
  }
}
