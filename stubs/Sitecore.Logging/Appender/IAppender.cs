// Stand-in for log4net.Appender.IAppender of the CMS host's logging assembly: where a logger's messages go.
namespace log4net.Appender
{
  public interface IAppender
  {
  }
}
