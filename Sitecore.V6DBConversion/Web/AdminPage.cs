/*
 * Base page that requires a logged-in upgrade session. Before each page's init it reads the
 * session flag, and unless the flag converts to true it redirects to the login page, passing the
 * current path and query as returnUrl.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Sitecore.V6DBConversion.Web
{
	public class AdminPage : System.Web.UI.Page
	{
		internal const string UserSessionKey = "UserSessionKey";
		private const string LoginPage = "/sitecore/admin/upgrade/Login.aspx";

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			CheckSecurity();
		}

		protected void CheckSecurity()
		{
			object userContext = Session[UserSessionKey];
			if (userContext == null || !Convert.ToBoolean(userContext))
			{
				Response.Redirect(String.Format("{0}?returnUrl={1}", LoginPage, HttpUtility.UrlEncode(Request.Url.PathAndQuery)));
			}
		}
	}
}
