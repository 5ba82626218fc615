namespace Sitecore.V6DBConversion
{
	public partial class TransferHtmlEditorProfiles
	{
		protected System.Web.UI.WebControls.MultiView mlvMain;

		protected System.Web.UI.WebControls.View viewMain;

		protected System.Web.UI.HtmlControls.HtmlForm mainForm;

		protected System.Web.UI.WebControls.RadioButtonList lstDatabases;

		protected System.Web.UI.WebControls.Button btnCopyProfiles;

		protected System.Web.UI.WebControls.Button btnRemove;

		protected System.Web.UI.WebControls.View viewNoData;

		protected System.Web.UI.WebControls.Panel pnlResponse;
	}
}
