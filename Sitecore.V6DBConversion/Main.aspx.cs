/*
 * Back button handler: clears SelectDatabases.ConversionIsAutomatic, then redirects to
 * SelectDatabases.aspx.
 */
namespace Sitecore.V6DBConversion
{
  using System;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using Sitecore.V6DBConversion.Web;

  public class Main : AdminPage
  {
    protected HtmlForm form;
    protected Button btnBack;

    protected void btnBack_Click(object sender, EventArgs e)
    {
      SelectDatabases.ConversionIsAutomatic = false;
      Response.Redirect("SelectDatabases.aspx");
    }
  }
}
