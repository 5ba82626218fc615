// Stand-in for the CMS host's Sitecore.Data.DataUri: an item in a language and version.
using Sitecore.Globalization;

namespace Sitecore.Data
{
  public class DataUri
  {
    public DataUri(ID itemID, Language language, Version version)
    {
      ItemID = itemID;
      Language = language;
      Version = version;
    }

    public ID ItemID { get; }

    public Language Language { get; }

    public Version Version { get; }
  }
}
