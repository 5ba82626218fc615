// Stand-in for the CMS host's Sitecore.Layouts.PageContext: the page the current request runs.
namespace Sitecore.Layouts
{
  public class PageContext
  {
    public System.Web.UI.Page Page
    {
      get { return System.Web.HttpContext.Current == null ? null : System.Web.HttpContext.Current.Handler as System.Web.UI.Page; }
    }
  }
}
