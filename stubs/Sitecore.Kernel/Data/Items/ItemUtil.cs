// Stand-in for the CMS host's Sitecore.Data.Items.ItemUtil.
using System;

namespace Sitecore.Data.Items
{
  public static class ItemUtil
  {
    public static Item CopyItem(Item source, Item destination, bool deep, bool keepIDs)
    {
      throw new NotImplementedException("Copying items between databases is not in the stand-in yet.");
    }
  }
}
