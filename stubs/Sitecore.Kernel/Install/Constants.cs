// Stand-in for the CMS host's Sitecore.Install.Constants: the package installer's constants.
namespace Sitecore.Install
{
  public static class Constants
  {
    // Separates the parts of a package entry's key ("<prefix>/<path>").
    public const char KeySeparator = '/';
  }
}
