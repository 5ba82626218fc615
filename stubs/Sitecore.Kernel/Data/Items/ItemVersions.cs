// Stand-in for the CMS host's Sitecore.Data.Items.ItemVersions: the versions of an item, in its language unless all
// languages are asked for.
using System.Linq;
using Sitecore.Collections;
using Sitecore.Globalization;

namespace Sitecore.Data.Items
{
  public class ItemVersions
  {
    private readonly Item item;

    internal ItemVersions(Item item)
    {
      this.item = item;
    }

    public int Count
    {
      get { return GetVersionNumbers(false).Length; }
    }

    public Version[] GetVersionNumbers(bool includeAllLanguages)
    {
      return GetUris(includeAllLanguages).Select(uri => uri.Version).ToArray();
    }

    public Item[] GetVersions()
    {
      return GetVersions(false);
    }

    public Item[] GetVersions(bool includeAllLanguages)
    {
      return GetUris(includeAllLanguages).Select(uri => item.Database.GetItem(item.ID, uri.Language, uri.Version)).ToArray();
    }

    // Adds the next version in the item's language and gives it.
    public Item AddVersion()
    {
      int number = item.Database.DataManager.AddVersion(item.InnerData.Definition, new VersionUri(item.Language, item.Version));
      return number < 0 ? null : item.Database.GetItem(item.ID, item.Language, Version.Parse(number));
    }

    // Removes the item's own version.
    public void RemoveVersion()
    {
      item.Database.DataManager.RemoveVersion(item.InnerData.Definition, new VersionUri(item.Language, item.Version));
    }

    public void RemoveAll(bool includeAllLanguages)
    {
      item.Database.DataManager.RemoveVersions(item.InnerData.Definition, includeAllLanguages ? Language.Invariant : item.Language, false);
    }

    private VersionUriList GetUris(bool includeAllLanguages)
    {
      VersionUriList uris = new VersionUriList();
      uris.AddRange(item.Database.DataManager.GetItemVersions(item.InnerData.Definition).Where(uri => includeAllLanguages || uri.Language.Equals(item.Language)));
      return uris;
    }
  }
}
