namespace Sitecore.V6DBConversion
{
  using System;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using Sitecore.Security.Authentication;
  using Sitecore.V6DBConversion.Web;

  /// <summary>
  /// Where AdminPage sends a user without a session: signs a user of the host in and returns to the page asked for.
  /// </summary>
  public class Login : System.Web.UI.Page
  {
    private const string DefaultDomain = "sitecore";
    private const string StartPage = "SelectDatabases.aspx";

    protected HtmlForm form;
    protected TextBox txtUserName;
    protected TextBox txtPassword;
    protected Button btnLogin;
    protected Label lblMessage;

    protected void btnLogin_Click(object sender, EventArgs e)
    {
      string userName = txtUserName.Text.Trim();
      if (userName.IndexOf('\\') < 0)
      {
        userName = DefaultDomain + "\\" + userName;
      }

      if (!AuthenticationManager.Login(userName, txtPassword.Text))
      {
        lblMessage.Text = "The user name or the password is wrong.";
        return;
      }

      Session[AdminPage.UserSessionKey] = true;
      string returnUrl = Request.QueryString["returnUrl"];
      Response.Redirect(string.IsNullOrEmpty(returnUrl) ? StartPage : returnUrl);
    }
  }
}
