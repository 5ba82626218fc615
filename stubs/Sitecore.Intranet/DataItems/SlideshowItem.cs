// Stand-in for the intranet module's Sitecore.Intranet.DataItems.SlideshowItem: a slideshow item.
using Sitecore.Data.Items;

namespace Sitecore.Intranet.DataItems
{
  public class SlideshowItem
  {
    public SlideshowItem(Item item)
    {
      InnerItem = item;
    }

    public Item InnerItem { get; }

    // The media folder named (by ID or path) in the slideshow's "MediaRoot" field, null where it names none.
    public Item MediaRoot
    {
      get { return InnerItem.Database.GetItem(InnerItem["MediaRoot"]); }
    }
  }
}
