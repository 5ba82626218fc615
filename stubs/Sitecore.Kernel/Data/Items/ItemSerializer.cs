// Stand-in for the CMS host's Sitecore.Data.Items.ItemSerializer.
using System;

namespace Sitecore.Data.Items
{
  public static class ItemSerializer
  {
    public static Item PasteItemXml(string xml, Item parent, bool changeIDs, PasteMode mode)
    {
      throw new NotImplementedException("Pasting item XML is not in the stand-in yet.");
    }
  }
}
