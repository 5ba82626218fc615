namespace Sitecore.V6DBConversion
{
  public partial class Cleanup
  {
    protected global::System.Web.UI.WebControls.MultiView mlvMain;

    protected global::System.Web.UI.WebControls.View viewMain;

    protected global::System.Web.UI.HtmlControls.HtmlForm mainForm;

    protected global::System.Web.UI.WebControls.CheckBoxList cblDatabases1;

    protected global::System.Web.UI.WebControls.Button btnMaster;

    protected global::System.Web.UI.WebControls.CheckBoxList cblDatabases2;

    protected global::System.Web.UI.WebControls.Button btnCleanSecurity;

    protected global::System.Web.UI.WebControls.View viewNoData;

    protected global::System.Web.UI.WebControls.Panel pnlResponse;
  }
}
