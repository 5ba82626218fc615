/*
 * Installs a diff package into the site and reports the outcome as a list of contingency entries.
 * InstallPackage builds a processing context tagged with the package name, action and mode, then
 * streams the package's entries through an EntrySorter into a SinkDispatcher that holds one sink
 * per supported command prefix. After the sink is flushed and finished, it registers the package
 * (upgrade only) and runs the post actions queued on the context. The entries, the post-action
 * flag and the history root are then read back from the CommandInstallerContext attached to that
 * same context. ExecutePostInstallationInstructions handles a package's metadata post step
 * separately, using a context of its own.
 */
namespace Sitecore.UpgradeFramework.Diff.Installer
{
  using global::Sitecore.Install.Framework;
  using global::Sitecore.Install.Metadata;
  using global::Sitecore.Install.Utils;
  using global::Sitecore.Install.Zip;

  using global::Sitecore.UpgradeFramework.Diff.Commands;
  using global::Sitecore.UpgradeFramework.Diff.Configuration;
  using global::Sitecore.UpgradeFramework.Diff.Installer.Files;
  using global::Sitecore.UpgradeFramework.Diff.Installer.Items;
  using global::Sitecore.UpgradeFramework.Diff.Installer.Messages;
  using global::Sitecore.UpgradeFramework.Diff.Installer.Utils;
  using global::Sitecore.UpgradeFramework.Diff.Interfaces;
  using global::Sitecore.UpgradeFramework.Diff.Utils;
  using InstallMode = global::Sitecore.UpgradeFramework.Diff.Utils.InstallMode;

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;

  public class DiffInstaller : global::Sitecore.Install.Installer
  {
    /// <summary>
    /// Chooses between upgrade and preview behaviour: it gates logging, package registration and
    /// post steps, and it is passed to SinkItemFactory so each command prefix gets the matching
    /// sink.
    /// </summary>
    readonly UpgradeAction action;

    static DiffInstaller()
    {
      CommandUtils.Initialize();
    }

    public DiffInstaller(UpgradeAction action)
    {
      this.action = action;
      CommandUtils.Initialize();
    }

    /// <summary>
    /// Starts from an empty entry list and discards both out values.
    /// </summary>
    public List<ContingencyEntry> InstallPackage(string path, InstallMode mode)
    {
      bool hasPostAction;
      string historyPath;

      return this.InstallPackage(path, mode, new List<ContingencyEntry>(), out hasPostAction, out historyPath);
    }

    public List<ContingencyEntry> InstallPackage(string path, InstallMode mode, out bool hasPostAction, out string historyPath)
    {
      return this.InstallPackage(path, mode, new List<ContingencyEntry>(), out hasPostAction, out historyPath);
    }

    public List<ContingencyEntry> InstallPackage(string path, InstallMode mode, IList<ContingencyEntry> entries, out bool hasPostAction, out string historyPath)
    {
      var context = this.CreateInstallationContext(Path.GetFileNameWithoutExtension(path), mode, entries);
      historyPath = string.Empty;

      var reader = new PackageReader(path);

      if (this.action == UpgradeAction.Upgrade)
      {
        BaseInstaller.InstallationLog.Info("Installing package: " + path);
        BaseInstaller.InstallationLog.Info("Installation Mode: " + mode.ToString());
      }

      // The sink must exist before the sorter populates it, because Populate pushes every package
      // entry into it.
      var sink = this.DoCreateInstallerSink(context);
      var sorter = new EntrySorter(reader);
      sorter.Initialize(context);
      sorter.Populate(sink);

      // Flush runs before Finish so that buffered entries reach their sinks before the sinks
      // complete their work.
      sink.Flush();
      sink.Finish();

      if (this.action == UpgradeAction.Upgrade)
      {
        try
        {
          // Any exception from registration is caught here, so the post actions and the result
          // collection below still run.
          this.RegisterPackage(context);
        }
        catch
        {
        }
      }

      // Post actions are queued on the context while the sinks process entries, so they can only
      // run after Finish.
      foreach (IProcessor<IProcessingContext> postAction in context.PostActions)
      {
        postAction.Process(context, context);
      }

      // Reads the results from the same context the sinks wrote to; a new context at this point
      // would hold none of them.
      var installerContext = CommandInstallerContext.GetContext(context);
      hasPostAction = installerContext.HasPostAction;
      historyPath = installerContext.HistoryRoot;

      return installerContext.GetContingencyEntries();
    }

    /// <summary>
    /// Runs what the package's metadata asks for after installation: the post step it names ("type, assembly"), created by
    /// reflection and run through its parameterless RunPostStep(), as the host's installer runs a package's post step. What
    /// happened is added to the entries as one entry and written to the history file (a path of the site or on disk); a
    /// preview runs nothing.
    /// </summary>
    public void ExecutePostInstallationInstructions(string packagePath, string historyPath, InstallMode mode, MetadataView metadata, IList<ContingencyEntry> entries, ref List<ContingencyEntry> result)
    {
      // Nothing is run unless the action is Upgrade and the metadata names a post step.
      if (this.action != UpgradeAction.Upgrade || metadata == null || string.IsNullOrEmpty(metadata.PostStep))
      {
        return;
      }

      string packageName = Path.GetFileNameWithoutExtension(packagePath);
      // Uses a context of its own, built from the given entries, so the post step's entry is added
      // alongside them.
      var installerContext = CommandInstallerContext.GetContext(this.CreateInstallationContext(packageName, mode, entries));
      Message message;
      ContingencyLevel level = ContingencyLevel.Info;
      try
      {
        BaseInstaller.InstallationLog.Info("Running the post step " + metadata.PostStep + " of the package " + packagePath);
        Type type = Type.GetType(metadata.PostStep, true);
        // Activator.CreateInstance(type, true) also accepts a non-public parameterless
        // constructor. If no public parameterless RunPostStep exists, GetMethod returns null, and
        // the resulting exception is handled as a failed post step.
        type.GetMethod("RunPostStep", Type.EmptyTypes).Invoke(Activator.CreateInstance(type, true), null);
        message = MessageFactory.GetMessage("PostStepMessage", metadata.PostStep, packageName);
      }
      catch (Exception ex)
      {
        // Invoke wraps errors thrown inside RunPostStep in a TargetInvocationException, so the
        // inner exception is unwrapped to report the real message.
        Exception error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
        message = MessageFactory.GetMessage("PostStepFailedMessage", metadata.PostStep, packageName, error.Message);
        level = ContingencyLevel.Error;
        BaseInstaller.InstallationLog.Error(message.Description, error);
      }

      // For package "update" the message ID is "update_poststep".
      message.UniqueMessageID = packageName + "_poststep";
      var entry = new ContingencyEntry(level, string.Empty, message);
      installerContext.AddContingencyEntry(entry);
      if (!string.IsNullOrEmpty(historyPath))
      {
        historyPath = InstallerUtils.MapRelatedPath(historyPath);
        Directory.CreateDirectory(Path.GetDirectoryName(historyPath));
        // Appends one line: the local time in sortable "s" format, then the level, then the long
        // description.
        File.AppendAllText(historyPath, DateTime.Now.ToString("s") + " " + entry.Level + ": " + entry.LongDescription + Environment.NewLine);
      }

      // The caller may pass null; a new list is created before the entry is added.
      result = result ?? new List<ContingencyEntry>();
      result.Add(entry);
    }

    public IProcessingContext CreateInstallationContext(string packageName, InstallMode mode, IList<ContingencyEntry> entries)
    {
      var context = global::Sitecore.Install.Installer.CreateInstallationContext();
      CommandInstallerContext.Setup(context, packageName, this.action, mode, entries);
      return context;
    }

    protected virtual ISink<PackageEntry> DoCreateInstallerSink(IProcessingContext context)
    {
      // The `as` cast gives null when the base sink is not a SinkDispatcher; in that case no
      // command sinks are added and null is returned.
      var sinkDispatcher = global::Sitecore.Install.Installer.CreateInstallerSink(context) as SinkDispatcher;
      if (sinkDispatcher != null)
      {
        sinkDispatcher.Initialize(context);
        // Adds a sink for each supported command prefix for which the factory returns one under
        // the current action; prefixes with no sink are left out.
        foreach (ICommand command in Factory.Instance.GetSupportedCommands().Values)
        {
          var sink = SinkItemFactory.GetInstallerSink(command.CommandPrefix, this.action, context);
          if (sink != null)
          {
            sinkDispatcher.AddSink(command.CommandPrefix, sink);
          }
        }
      }

      return sinkDispatcher;
    }
  }
}
