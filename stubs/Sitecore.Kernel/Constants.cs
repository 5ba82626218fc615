// Stand-in for the CMS host's Sitecore.Constants.
namespace Sitecore
{
  public static class Constants
  {
    public static readonly string SitecoreClientUsersRole = "sitecore\\Sitecore Client Users";
  }
}
