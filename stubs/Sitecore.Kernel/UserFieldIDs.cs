// Stand-in for the CMS host's Sitecore.UserFieldIDs: IDs of the fields of a user item.
// The values are the stand-in's own fixed IDs.
using Sitecore.Data;

namespace Sitecore
{
  public static class UserFieldIDs
  {
    public static readonly ID Administrator = ID.Parse("{4D923717-CB4F-4C04-8AB0-3B391CB70850}");
    public static readonly ID Roles = ID.Parse("{0CB23BFE-3680-4C09-AFD5-21F09B8D4DA0}");
  }
}
