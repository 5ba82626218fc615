// Stand-in for the CMS host's Sitecore.Data.VersionUri: a language and version of an item.
using Sitecore.Globalization;

namespace Sitecore.Data
{
  public class VersionUri
  {
    public VersionUri(Language language, Version version)
    {
      Language = language;
      Version = version;
    }

    public Language Language { get; }

    public Version Version { get; }
  }
}
