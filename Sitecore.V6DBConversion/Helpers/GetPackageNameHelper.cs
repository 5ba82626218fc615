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
      var packageFilePath = GetExpectedPackagePath();
      return File.Exists(packageFilePath) ? packageFilePath : null;
    }

    // The file the setting DBCT.UpgradePackageFileName names under /sitecore/admin/Packages, whether it is there or not.
    public static string GetExpectedPackagePath()
    {
      var upgradePackageName = "/sitecore/admin/Packages/{0}".FormatWith(Settings.GetSetting("DBCT.UpgradePackageFileName"));
      return Globals.Server.MapPath(upgradePackageName);
    }
  }
}
