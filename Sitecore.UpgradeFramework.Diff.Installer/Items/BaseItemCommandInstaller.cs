/*
 * A base for package-entry sinks that stores the processing context, guards the sink calls until
 * that context is set, and turns a failed entry into a logged error contingency. Initialize must
 * run before Flush, Finish or ProcessingContext, because each of these asserts that a context is
 * present.
 */
using System;
using Sitecore.Diagnostics;
using Sitecore.Install.Framework;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  public abstract class BaseItemCommandInstaller : BaseInstaller, ISink<PackageEntry>
  {
    /// <summary>
    /// Null until Initialize runs. IsInitialized is true only when this is non-null.
    /// </summary>
    protected IProcessingContext _processingContext;

    #region ISink<PackageEntry> Members

    public abstract void Put(PackageEntry entry);

    protected void AssertInit()
    {
      Assert.IsTrue(IsInitialized, "The Sink should be initialized");
    }

    public virtual void Initialize(IProcessingContext context)
    {
      Assert.ArgumentNotNull(context, "context");
      // Storing the context is the only initialization step. A second call replaces the stored
      // context.
      this._processingContext = context;

    }

    public virtual void Flush()
    {
      AssertInit();
    }

    public virtual void Finish()
    {
      AssertInit();
    }

    public bool IsInitialized
    {
      get { return this._processingContext != null; }
    }

    public IProcessingContext ProcessingContext
    {
      get { AssertInit(); return this._processingContext; }
    }

    #endregion

    /// <summary>
    /// Returns a reader on the entry's stream that skips whitespace and is already positioned on
    /// the root content node.
    /// </summary>
    protected virtual XmlReader GetReader(PackageEntry entry)
    {
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreWhitespace = true;

        XmlReader reader = XmlReader.Create(entry.GetStream().Stream, settings);

        reader.MoveToContent();
        return reader;
    }

    protected virtual void HandleError(PackageEntry entry, Exception ex, CommandInstallerContext context)
    {
      // The message carries the entry key and the full exception text, including the stack trace.
      Message errorMessage = MessageFactory.GetMessage("InstallationErrorMessage", new string[] { entry.Key, ex.ToString() });
      errorMessage.UniqueMessageID = GetCommandKey(null, entry, null);

      // The database is given as "Undefined" because a failed entry has no known database.
      ContingencyEntry contingencyEntry = new ContingencyEntry(ContingencyLevel.Error, "Undefined", errorMessage);
      // The behavior is looked up by the entry's command key, so a behavior chosen for this key
      // also applies to its error.
      contingencyEntry.Behavior = context.GetBehavior(contingencyEntry.CommandKey, null, String.Empty, entry);
      context.AddContingencyEntry(contingencyEntry);

      Log(LogLevel.Error, errorMessage.Description);
    }
  }
}
