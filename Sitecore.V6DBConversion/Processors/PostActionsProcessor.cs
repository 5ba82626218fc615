/*
 * Runs the post-installation step of an upgrade package against one database. It uses the package
 * path and output supplied by UpgradePackageBase and the history file passed to the constructor.
 */
using System.Collections.Generic;
using Sitecore.Configuration;
using Sitecore.Data.DataProviders;
using Sitecore.StringExtensions;
using Sitecore.UpgradeFramework.Diff.Installer;
using Sitecore.UpgradeFramework.Diff.Utils;
using Sitecore.Install.Metadata;

namespace Sitecore.V6DBConversion.Processors
{
  public class PostActionsProcessor : UpgradePackageBase
  {
    private readonly string historyFilePath;

    public PostActionsProcessor(IOutput output, string databaseName, string historyFilePath)
      : base(output, databaseName)
    {
      this.historyFilePath = historyFilePath;
    }

    protected override void InternalProcess()
    {
      var metadata = UpgradeFramework.UpgradeHelper.LoadMetadata(PackagePath);
      // A package without metadata or with an empty PostStep is skipped silently, without a
      // heading.
      if (metadata == null || string.IsNullOrEmpty(metadata.PostStep))
      {
        return;
      }
      Utils.Out("<h2>Installing post actions to '{0}' database</h2>".FormatWith(databaseName));
      var entries = new List<ContingencyEntry>();
      DiffInstaller.ExecutePostInstallationInstructions(PackagePath, this.historyFilePath, UpgradeFramework.Diff.Utils.InstallMode.Install, metadata, null, ref entries);
      
      // Reached only if the installer call returns; its contingency entries are then printed after
      // the success line.
      output.Info("Update package post actions have been installed successfully", 3);

      PrintMessages(entries);
    }
  }
}
