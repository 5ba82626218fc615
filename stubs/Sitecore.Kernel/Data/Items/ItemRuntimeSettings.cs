// Stand-in for the CMS host's Sitecore.Data.Items.ItemRuntimeSettings: how an item object is saved.
namespace Sitecore.Data.Items
{
  public class ItemRuntimeSettings
  {
    // The host leaves the statistics fields alone on save; the stand-in never writes them.
    public bool ReadOnlyStatistics { get; set; }

    // EndEdit saves all the item's field values, not only those changed.
    public bool SaveAll { get; set; }
  }
}
