// Stand-in for log4net.Layout.ILayout of the CMS host's logging assembly: how a message is written.
namespace log4net.Layout
{
  public interface ILayout
  {
  }
}
