/*
 * Installs the package at PackagePath into a single database through DiffInstaller.InstallPackage,
 * rebuilding that database's link database before the install and again after a successful one.
 * The paths of the saved history and log files are exposed for callers. A contingency entry at
 * Error level prints all messages and throws, so the second rebuild and the success message are
 * skipped.
 */
namespace Sitecore.V6DBConversion.Processors
{
  using System.Collections.Generic;
  using Sitecore.Configuration;
  using Sitecore.StringExtensions;
  using Sitecore.UpgradeFramework;
  using Sitecore.UpgradeFramework.Diff.Installer;
  using Sitecore.UpgradeFramework.Diff.Utils;
  using Sitecore.V6DBConversion.Helpers;

  public class UpgradePackageProcessor : UpgradePackageBase
  {
    public string HistoryFilePath { get; private set; }

    public string LogFilePath { get; private set; }

    public UpgradePackageProcessor(IOutput output, string databaseName) : base(output, databaseName)
    {
    }

    protected override void InternalProcess()
    {
      RebuildLinkDatabase();

      bool allFilesProcessed;
      string fullHistoryFileName;

      List<ContingencyEntry> contingencyList = DiffInstaller.InstallPackage(PackagePath, InstallMode.Install, null, out allFilesProcessed, out fullHistoryFileName);

      // The result is saved and both paths are set before the error check, so the paths are filled
      // even when the method then throws.
      UpgradeHelper.SaveResult(contingencyList, fullHistoryFileName);
      HistoryFilePath = GetPathToLogFileHelper.LocalLogFilePath(UpgradeHelper.GetInstallationHistoryLogPath(fullHistoryFileName));
      LogFilePath = GetPathToLogFileHelper.LocalLogFilePath(UpgradeHelper.GetInstallationLogFilePath(fullHistoryFileName));

      if (contingencyList.Exists(entry => entry.Level == ContingencyLevel.Error))
      {
        this.PrintMessages(contingencyList);
        throw new System.Exception("The update package has been installed with errors");
      }

      this.output.Info("Update package has been installed successfully", 3);

      RebuildLinkDatabase();

      this.PrintMessages(contingencyList);

      contingencyList.Clear();
    }

    /// <summary>
    /// Looks up the database by the name given to the constructor and rebuilds its links through
    /// the global link database.
    /// </summary>
    private void RebuildLinkDatabase()
    {
      var database = Factory.GetDatabase(this.databaseName);
      var linkDatabase = Sitecore.Globals.LinkDatabase;

      this.output.Info("Rebuilding link database: {0}...".FormatWith(database.Name));
      linkDatabase.Rebuild(database);
    }

  }
}
