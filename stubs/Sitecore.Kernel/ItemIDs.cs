// Stand-in for the CMS host's Sitecore.ItemIDs: IDs of well-known items.
// The values are the stand-in's own fixed IDs.
using Sitecore.Data;

namespace Sitecore
{
  public static class ItemIDs
  {
    public static readonly ID TemplateRoot = ID.Parse("{DC1AA5F1-6A13-4641-9C79-57971FB3C9AE}");
    public static readonly ID Null = ID.Null;
  }
}
