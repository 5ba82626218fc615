/*
 * Exception that wraps a failed file installation and carries the batch path, the history path and
 * the list of contingency entries from that run, exposing them read-only so a handler can report
 * on them or act on them.
 */
namespace Sitecore.UpgradeFramework.Diff.Installer.Exceptions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// General post step installation exception
    /// </summary>
    public class PostStepInstallerException : Exception
    {
        private string _processBatchPath;

        private System.Collections.Generic.List<ContingencyEntry> _entries;

        private string _historyPath;

        /// <summary>
        /// The message is always the fixed text 'Error has occurred during file installation.' and
        /// ex becomes the inner exception. The entries list is stored by reference, not copied.
        /// </summary>
        public PostStepInstallerException(Exception ex, string batchPath, List<ContingencyEntry> entries, string historyPath)
            : base("Error has occurred during file installation.", ex)
        {
            _processBatchPath = batchPath;
            _historyPath = historyPath;
            _entries = entries;
        }

        public string HistoryPath
        {
            get { return _historyPath; }
        }

        public System.Collections.Generic.List<ContingencyEntry> Entries
        {
            get { return _entries; }
        }

        public string ProcessBatchPath
        {
            get { return _processBatchPath; }
        }
    }        
}
