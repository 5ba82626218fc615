// Stand-in for log4net.Repository.Hierarchy.Hierarchy of the CMS host's logging assembly: a logger repository; the
// package's Hierarchy does the work.
extern alias pkg;
using log4net.spi;

namespace log4net.Repository.Hierarchy
{
  public class Hierarchy
  {
    internal pkg::log4net.Repository.Hierarchy.Hierarchy Inner { get; } = new pkg::log4net.Repository.Hierarchy.Hierarchy();

    public bool Configured
    {
      set { Inner.Configured = value; }
    }

    public Level Threshold
    {
      set { Inner.Threshold = value.Inner; }
    }
  }
}
