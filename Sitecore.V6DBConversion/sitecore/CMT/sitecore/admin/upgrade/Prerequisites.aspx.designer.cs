namespace Sitecore.CMT.sitecore.admin.upgrade
{
  public partial class Prerequisites
  {
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
  }
}
