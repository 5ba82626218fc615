// Stand-in for the CMS host's Sitecore.Data.Archiving.ArchiveQuery: which archive entries to get.
namespace Sitecore.Data.Archiving
{
  public class ArchiveQuery
  {
    public ID ItemId { get; set; }
  }
}
