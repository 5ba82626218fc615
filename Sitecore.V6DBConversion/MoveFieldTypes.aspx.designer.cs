namespace Sitecore.V6DBConversion
{
  public partial class MoveFieldTypes
  {
    protected global::System.Web.UI.WebControls.MultiView mlvMain;

    protected global::System.Web.UI.WebControls.View viewMain;

    protected global::System.Web.UI.HtmlControls.HtmlForm form;

    protected global::System.Web.UI.WebControls.CheckBoxList cblDatabases;

    protected global::System.Web.UI.WebControls.Button btnProcess;

    protected global::System.Web.UI.WebControls.Panel pnlResponse;

    protected global::System.Web.UI.WebControls.View viewMainNoData;

    protected global::System.Web.UI.WebControls.View viewResponse;
  }
}
