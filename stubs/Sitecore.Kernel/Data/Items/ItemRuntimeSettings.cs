// Stand-in for the CMS host's Sitecore.Data.Items.ItemRuntimeSettings: how an item behaves while it is edited.
namespace Sitecore.Data.Items
{
  public class ItemRuntimeSettings
  {
    public bool ReadOnlyStatistics { get; set; }
  }
}
