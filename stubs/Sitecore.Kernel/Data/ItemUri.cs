// Stand-in for the CMS host's Sitecore.Data.ItemUri: an item version of a database.
using Sitecore.Globalization;

namespace Sitecore.Data
{
  public class ItemUri
  {
    public ItemUri(ID itemID, Language language, Version version, Database database)
    {
      ItemID = itemID;
      Language = language;
      Version = version;
      DatabaseName = database.Name;
    }

    public ID ItemID { get; }

    public Language Language { get; }

    public Version Version { get; }

    public string DatabaseName { get; }

    public DataUri ToDataUri()
    {
      return new DataUri(ItemID, Language, Version);
    }
  }
}
