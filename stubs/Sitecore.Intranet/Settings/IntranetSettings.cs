// Stand-in for the intranet module's Sitecore.Intranet.Settings.IntranetSettings: the module's settings.
using Sitecore.Data;
using Sitecore.Intranet.Utils;

namespace Sitecore.Intranet.Settings
{
  public static class IntranetSettings
  {
    // The database of the current intranet site.
    public static Database SiteDatabase
    {
      get { return IntranetUtil.CurrentIntranetSite.Database; }
    }
  }
}
