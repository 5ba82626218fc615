using System.IO;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.IO;
using Sitecore.StringExtensions;

namespace Sitecore.V6DBConversion.Helpers
{
  public class GetPackageNameHelper
  {
    public static string GetPackagePath()
    {
      var upgradePackageName = "/sitecore/admin/Packages/{0}".FormatWith(Settings.GetSetting("DBCT.UpgradePackageFileName"));
      var packageFilePath = Globals.Server.MapPath(upgradePackageName);
      return File.Exists(packageFilePath) ? packageFilePath : null;
    }
  }
}
