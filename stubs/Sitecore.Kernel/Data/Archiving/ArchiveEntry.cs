// Stand-in for the CMS host's Sitecore.Data.Archiving.ArchiveEntry: an entry of an archive.
namespace Sitecore.Data.Archiving
{
  public class ArchiveEntry
  {
  }
}
