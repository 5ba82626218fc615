// Stand-in for log4net.Appender.SitecoreLogFileAppender of the CMS host's logging assembly: a file appender whose file
// name may hold {date}, written as the day's yyyyMMdd; the package's FileAppender does the writing.
extern alias pkg;
using System;
using log4net.Layout;

namespace log4net.Appender
{
  public class SitecoreLogFileAppender : IAppender
  {
    internal pkg::log4net.Appender.FileAppender Inner { get; } = new pkg::log4net.Appender.FileAppender();

    public string File
    {
      set { Inner.File = value.Replace("{date}", DateTime.Now.ToString("yyyyMMdd")); }
    }

    public bool AppendToFile
    {
      set { Inner.AppendToFile = value; }
    }

    public string Name
    {
      set { Inner.Name = value; }
    }

    public ILayout Layout
    {
      set { Inner.Layout = ((PatternLayout)value).Inner; }
    }

    public void ActivateOptions()
    {
      Inner.ActivateOptions();
    }
  }
}
