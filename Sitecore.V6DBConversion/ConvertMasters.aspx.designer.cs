namespace Sitecore.V6DBConversion
{
	public partial class ConvertMasters
	{
		protected System.Web.UI.HtmlControls.HtmlForm form;

		protected System.Web.UI.WebControls.MultiView mlvMain;

		protected System.Web.UI.WebControls.View viewNoData;

		protected System.Web.UI.WebControls.View viewMain;

		protected System.Web.UI.WebControls.CheckBoxList cblDatabases;

		protected System.Web.UI.WebControls.Button GoButton;

		protected System.Web.UI.WebControls.Panel pnlResponse;
	}
}
