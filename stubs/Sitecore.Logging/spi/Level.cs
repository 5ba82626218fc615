// Stand-in for log4net.spi.Level of the CMS host's logging assembly: a logging level; the package's level does the work.
extern alias pkg;

namespace log4net.spi
{
  public class Level
  {
    public static readonly Level ALL = new Level(pkg::log4net.Core.Level.All);

    private Level(pkg::log4net.Core.Level inner)
    {
      Inner = inner;
    }

    internal pkg::log4net.Core.Level Inner { get; }
  }
}
