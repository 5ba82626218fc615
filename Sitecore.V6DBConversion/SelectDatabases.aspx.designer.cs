namespace Sitecore.V6DBConversion
{
	public partial class SelectDatabases
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;
		protected global::System.Web.UI.WebControls.Repeater rptDatabases;
		protected global::System.Web.UI.HtmlControls.HtmlInputRadioButton rbnAutomaticConversion;
		protected global::System.Web.UI.HtmlControls.HtmlInputRadioButton rbnManualConversion;
		protected global::System.Web.UI.WebControls.Button btnBack;
		protected global::System.Web.UI.WebControls.Button btnNext;
	}
}
