// Stand-in for log4net.Layout.PatternLayout of the CMS host's logging assembly: a layout by conversion pattern; the
// package's PatternLayout does the work.
extern alias pkg;

namespace log4net.Layout
{
  public class PatternLayout : ILayout
  {
    public PatternLayout(string pattern)
    {
      Inner = new pkg::log4net.Layout.PatternLayout(pattern);
    }

    internal pkg::log4net.Layout.PatternLayout Inner { get; }
  }
}
