// Declared so the update-package step builds: these names stand for the project's own installer and helper
// (008/009/012, Sitecore.UpgradeFramework.*), to which issue 17 points the callers; then this file goes. Nothing here works.
using System;
using System.Collections.Generic;

namespace Sitecore.Update
{
  public static class UpdateHelper
  {
    public static Metadata.MetadataView LoadMetadata(string packagePath)
    {
      throw new NotImplementedException("The update package step is not written yet.");
    }

    public static string GetInstallationHistoryLogPath(string historyPath)
    {
      throw new NotImplementedException("The update package step is not written yet.");
    }

    public static string GetInstallationLogFilePath(string historyPath)
    {
      throw new NotImplementedException("The update package step is not written yet.");
    }
  }
}

namespace Sitecore.Update.Metadata
{
  public class MetadataView
  {
    public string PostStep { get; set; }
  }
}

namespace Sitecore.Update.Utils
{
  public enum InstallMode
  {
    Install
  }
}

namespace Sitecore.Update.Installer.Utils
{
  public enum UpgradeAction
  {
    Upgrade
  }
}

namespace Sitecore.Update.Installer
{
  public enum ContingencyLevel
  {
    Collision,
    Warning,
    Error,
    Message
  }

  public class ContingencyEntry
  {
    public ContingencyLevel Level { get; set; }
  }

  public class DiffInstaller
  {
    public DiffInstaller(Utils.UpgradeAction action)
    {
    }

    public List<ContingencyEntry> InstallPackage(string path, Update.Utils.InstallMode mode, IList<ContingencyEntry> entries, out bool hasPostAction, out string historyPath)
    {
      throw new NotImplementedException("The update package step is not written yet.");
    }

    public void ExecutePostInstallationInstructions(string packagePath, string historyPath, Update.Utils.InstallMode mode, Metadata.MetadataView metadata, object processingContext, ref List<ContingencyEntry> entries)
    {
      throw new NotImplementedException("The update package step is not written yet.");
    }
  }
}
