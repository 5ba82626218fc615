// Stand-in for the CMS host's Sitecore.Install.Metadata.MetadataView: a package's metadata as read into a processing context
// by MetadataSink: the text of the package entry "metadata/<name>" for each name ("" where the package has none).
using Sitecore.Install.Framework;

namespace Sitecore.Install.Metadata
{
  public class MetadataView
  {
    private readonly IProcessingContext context;

    public MetadataView(IProcessingContext context)
    {
      this.context = context;
    }

    public string PackageName
    {
      get { return this["PackageName"]; }
    }

    public string Readme
    {
      get { return this["Readme"]; }
    }

    // The post step to run after installation: "type, assembly".
    public string PostStep
    {
      get { return this["PostStep"]; }
    }

    internal IProcessingContext Context
    {
      get { return context; }
    }

    private string this[string name]
    {
      get
      {
        object value;
        return context.Data.TryGetValue(MetadataSink.Prefix + Constants.KeySeparator + name, out value) ? (string)value : string.Empty;
      }
    }
  }
}
