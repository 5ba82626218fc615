// Stand-in for the CMS host's Sitecore.Links.LinkManager: the dynamic link of an item names it by its short ID.
using Sitecore.Data.Items;

namespace Sitecore.Links
{
  public static class LinkManager
  {
    public static string GetDynamicUrl(Item item)
    {
      return "~/link.aspx?_id=" + item.ID.ToShortID() + "&_z=z";
    }
  }
}
