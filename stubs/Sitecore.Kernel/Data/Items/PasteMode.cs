// Stand-in for the CMS host's Sitecore.Data.Items.PasteMode.
namespace Sitecore.Data.Items
{
  public enum PasteMode
  {
    Undefined,
    Overwrite,
    Merge
  }
}
