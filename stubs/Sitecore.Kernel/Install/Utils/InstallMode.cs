// Stand-in for the CMS host's Sitecore.Install.Utils.InstallMode: what the installer does with an item that exists.
namespace Sitecore.Install.Utils
{
  public enum InstallMode
  {
    Undefined,
    Overwrite,
    Skip
  }
}
