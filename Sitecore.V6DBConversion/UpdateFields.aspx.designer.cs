namespace Sitecore.V6DBConversion
{
  public partial class UpdateFields
  {
    protected global::System.Web.UI.HtmlControls.HtmlForm mainForm;

    protected global::System.Web.UI.WebControls.MultiView mlvMain;

    protected global::System.Web.UI.WebControls.View viewMain;

    protected global::System.Web.UI.WebControls.CheckBoxList cblDatabases;

    protected global::System.Web.UI.WebControls.Button Button1;

    protected global::System.Web.UI.WebControls.View viewNoData;

    protected global::System.Web.UI.WebControls.Panel pnlResponse;
  }
}
