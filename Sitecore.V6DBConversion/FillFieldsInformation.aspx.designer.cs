namespace Sitecore.V6DBConversion
{
  public partial class FillFieldsInformation
  {
    protected global::System.Web.UI.HtmlControls.HtmlForm mainForm;

    protected global::System.Web.UI.WebControls.TextBox txtFileName;

    protected global::System.Web.UI.WebControls.DropDownList lstDatabase;

    protected global::System.Web.UI.WebControls.Button btnGo;
  }
}
