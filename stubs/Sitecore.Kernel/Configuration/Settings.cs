// Stand-in for the CMS host's Sitecore.Configuration.Settings: settings from the program's .config appSettings.
using System;
using System.Configuration;
using System.IO;

namespace Sitecore.Configuration
{
  public static class Settings
  {
    // The folder of the program's data and logs: appSetting "DataFolder", relative to the program's folder; "data" by default.
    public static string DataFolder
    {
      get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "data"); }
    }

    // The site's folder for temporary files: appSetting "TempFolder", a path of the site; "/temp" by default.
    public static string TempFolderPath
    {
      get { return ConfigurationManager.AppSettings["TempFolder"] ?? "/temp"; }
    }

    // Whether deleted items go to the recycle bin: appSetting "RecycleBinActive"; true by default.
    public static bool RecycleBinActive
    {
      get { return !string.Equals(ConfigurationManager.AppSettings["RecycleBinActive"], "false", StringComparison.OrdinalIgnoreCase); }
    }

    // An appSetting, "" where there is none.
    public static string GetSetting(string name)
    {
      return ConfigurationManager.AppSettings[name] ?? string.Empty;
    }

    // The site's log folder: appSetting "LogFolder", "/temp/logs" by default.
    public static string LogFolder
    {
      get { return ConfigurationManager.AppSettings["LogFolder"] ?? "/temp/logs"; }
    }

    // appSetting "DefaultSQLTimeout" ("hh:mm:ss"), 5 minutes by default.
    public static TimeSpan DefaultSQLTimeout
    {
      get { return TimeSpan.Parse(ConfigurationManager.AppSettings["DefaultSQLTimeout"] ?? "00:05:00"); }
    }

    public static class Indexing
    {
      // The stand-in keeps no search indexes; the switch is only kept.
      public static bool Enabled { get; set; }
    }
  }
}
