// Stand-in for log4net.spi.ILogger of the CMS host's logging assembly: what a LogImpl writes through (a RootLogger here).
namespace log4net.spi
{
  public interface ILogger
  {
  }
}
