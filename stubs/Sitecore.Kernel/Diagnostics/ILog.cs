// Stand-in for the CMS host's logger (Sitecore.Diagnostics.ILog as LoggerFactory gives it).
namespace Sitecore.Diagnostics
{
  public class ILog
  {
    public bool IsDebugEnabled
    {
      get { return false; }
    }
  }
}
