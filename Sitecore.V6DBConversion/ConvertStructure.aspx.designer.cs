namespace Sitecore.V6DBConversion
{
  public partial class ConvertStructure
  {
    protected global::System.Web.UI.HtmlControls.HtmlForm mainForm;

    protected global::System.Web.UI.WebControls.MultiView mlvMain;

    protected global::System.Web.UI.WebControls.View viewNothingToConvert;

    protected global::System.Web.UI.WebControls.View viewConvert;

    protected global::System.Web.UI.WebControls.BulletedList lstDatabases;

    protected global::System.Web.UI.WebControls.Button btnConvert;

    protected global::System.Web.UI.WebControls.View viewConversion;

    protected global::System.Web.UI.WebControls.Panel pnlResponse;
  }
}
