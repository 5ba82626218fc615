// Stand-in for log4net.Repository.Hierarchy.RootLogger of the CMS host's logging assembly: a root logger with its
// appenders; the package's RootLogger does the work.
extern alias pkg;
using log4net.Appender;
using log4net.spi;

namespace log4net.Repository.Hierarchy
{
  public class RootLogger : ILogger
  {
    public RootLogger(Level level)
    {
      Inner = new pkg::log4net.Repository.Hierarchy.RootLogger(level.Inner);
    }

    internal pkg::log4net.Repository.Hierarchy.RootLogger Inner { get; }

    public Hierarchy Hierarchy
    {
      set { Inner.Hierarchy = value.Inner; }
    }

    public void AddAppender(IAppender appender)
    {
      Inner.AddAppender(((SitecoreLogFileAppender)appender).Inner);
    }
  }
}
