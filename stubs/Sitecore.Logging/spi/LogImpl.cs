// Stand-in for log4net.spi.LogImpl of the CMS host's logging assembly: an ILog writing through a logger; the package's
// LogImpl does the work.
extern alias pkg;
using log4net.Repository.Hierarchy;

namespace log4net.spi
{
  public class LogImpl : ILog
  {
    private readonly pkg::log4net.Core.LogImpl inner;

    public LogImpl(ILogger logger)
    {
      inner = new pkg::log4net.Core.LogImpl(((RootLogger)logger).Inner);
    }

    public void Info(object message)
    {
      inner.Info(message);
    }

    public void Error(object message)
    {
      inner.Error(message);
    }
  }
}
