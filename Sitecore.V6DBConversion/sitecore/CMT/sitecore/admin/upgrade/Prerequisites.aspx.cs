namespace Sitecore.CMT.sitecore.admin.upgrade
{
  using System;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;

  /// <summary>
  /// The prerequisites page.
  /// </summary>
  public partial class Prerequisites : System.Web.UI.Page
  {
    /// <summary>
    /// Handles the page load event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event args.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
    }
  }
}
