// Stand-in for the CMS host's Sitecore.Diagnostics.LoggerFactory: the stand-in's log writes no debug lines.
using System;

namespace Sitecore.Diagnostics
{
  public static class LoggerFactory
  {
    public static ILog GetLogger(Type type)
    {
      return new ILog();
    }
  }
}
