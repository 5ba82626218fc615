// Stand-in for log4net.ILog of the CMS host's logging assembly: a logger to write messages to.
namespace log4net
{
  public interface ILog
  {
    void Info(object message);

    void Error(object message);
  }
}
