// Stand-in for the CMS host's Sitecore.Data.Database: a named database whose items are read and written through its data
// providers (Factory.GetDatabase builds it from the program's config). An item is read in a language ("en" unless one is
// asked; Language.Any takes the first language the item has a version in) and that language's latest version (1 if none).
using System.Linq;
using Sitecore.Collections;
using Sitecore.Data.DataProviders;
using Sitecore.Data.Items;
using Sitecore.Globalization;

namespace Sitecore.Data
{
  public class Database
  {
    private static readonly Language DefaultLanguage = Language.Parse("en");
    private readonly DataProvider[] providers;

    internal Database(string name, DataProvider[] providers)
    {
      Name = name;
      this.providers = providers;
      foreach (DataProvider provider in providers)
      {
        provider.Database = this;
      }
      DataManager = new DataManager(this);
      Engines = new DatabaseEngines(this);
      Items = new ItemRecords(this);
      Templates = new TemplateRecords(this);
      Masters = new MasterRecords(this);
    }

    public string Name { get; }

    public DataManager DataManager { get; }

    public DatabaseEngines Engines { get; }

    public ItemRecords Items { get; }

    public TemplateRecords Templates { get; }

    public MasterRecords Masters { get; }

    public DataProvider[] GetDataProviders()
    {
      return (DataProvider[])providers.Clone();
    }

    // The first of the items that have no parent.
    public Item GetRootItem()
    {
      ID rootID = DataManager.GetChildIDs(new ItemDefinition(ID.Null, string.Empty, ID.Null, ID.Null)).FirstOrDefault();
      return rootID == null ? null : GetItem(rootID);
    }

    // An item by its ID ("{GUID}") or its path.
    public Item GetItem(string path)
    {
      return GetItem(path, DefaultLanguage);
    }

    public Item GetItem(string path, Language language)
    {
      ID itemID = ID.IsID(path) ? ID.Parse(path) : DataManager.ResolvePath(path);
      return itemID == null ? null : GetItem(itemID, language);
    }

    public Item GetItem(ID itemID)
    {
      return GetItem(itemID, DefaultLanguage);
    }

    public Item GetItem(ID itemID, Language language)
    {
      ItemDefinition definition = DataManager.GetItemDefinition(itemID);
      if (definition == null)
      {
        return null;
      }
      VersionUriList versions = DataManager.GetItemVersions(definition);
      if (language.Equals(Language.Any))
      {
        language = versions.Count > 0 ? versions[0].Language : DefaultLanguage;
      }
      VersionUri latest = versions.LastOrDefault(v => v.Language.Equals(language));
      Version version = latest != null ? latest.Version : Version.Parse(1);
      FieldList fields = DataManager.GetItemFields(definition, new VersionUri(language, version));
      return new Item(itemID, new ItemData(definition, language, version, fields), this);
    }

    public DatabaseProperties Properties
    {
      get { return new DatabaseProperties(this); }
    }

    // The item a query finds; the stand-in takes item paths as queries.
    public Item SelectSingleItem(string query)
    {
      return GetItem(query);
    }

    // The item in that version (Version.Latest: its latest version), whether or not the version exists.
    public Item GetItem(ID itemID, Language language, Version version)
    {
      ItemDefinition definition = version.Equals(Version.Latest) ? null : DataManager.GetItemDefinition(itemID);
      return definition == null ? (version.Equals(Version.Latest) ? GetItem(itemID, language) : null)
        : new Item(itemID, new ItemData(definition, language, version, DataManager.GetItemFields(definition, new VersionUri(language, version))), this);
    }

    public Item GetItem(DataUri uri)
    {
      return GetItem(uri.ItemID, uri.Language, uri.Version);
    }

    // The item of the path, creating the missing items of the path as folders.
    public Item CreateItemPath(string path)
    {
      Item item = null;
      string itemPath = string.Empty;
      foreach (string name in MainUtil.Split(path, '/'))
      {
        itemPath += "/" + name;
        Item next = GetItem(itemPath);
        if (next == null)
        {
          ID itemID = ID.NewID;
          DataManager.CreateItem(itemID, name, TemplateIDs.Folder, item == null ? new ItemDefinition(ID.Null, string.Empty, ID.Null, ID.Null) : item.InnerData.Definition);
          next = GetItem(itemID);
        }
        item = next;
      }
      return item;
    }
  }
}
