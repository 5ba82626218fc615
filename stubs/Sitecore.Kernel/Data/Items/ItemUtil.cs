// Stand-in for the CMS host's Sitecore.Data.Items.ItemUtil: copies an item, also into another database, through its XML.
namespace Sitecore.Data.Items
{
  public static class ItemUtil
  {
    public static Item CopyItem(Item source, Item destination, bool deep, bool keepIDs)
    {
      return ItemSerializer.PasteItemXml(source.GetOuterXml(deep), destination, !keepIDs, PasteMode.Undefined);
    }
  }
}
