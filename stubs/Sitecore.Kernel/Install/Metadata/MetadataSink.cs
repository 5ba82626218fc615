// Stand-in for the CMS host's Sitecore.Install.Metadata.MetadataSink: takes a package's "metadata/<name>" entries (UTF-8 text)
// into its view's processing context and passes the other entries over.
using System.IO;
using System.Text;
using Sitecore.Install.Framework;

namespace Sitecore.Install.Metadata
{
  public class MetadataSink : ISink<PackageEntry>
  {
    internal const string Prefix = "metadata";

    private readonly MetadataView view;

    public MetadataSink(MetadataView view)
    {
      this.view = view;
    }

    public void Initialize(IProcessingContext context)
    {
    }

    public void Put(PackageEntry entry)
    {
      if (entry.Key.StartsWith(Prefix + Constants.KeySeparator))
      {
        using (StreamReader reader = new StreamReader(entry.GetStream().Stream, Encoding.UTF8))
        {
          view.Context.Data[entry.Key] = reader.ReadToEnd();
        }
      }
    }

    public void Flush()
    {
    }

    public void Finish()
    {
    }
  }
}
