using Sitecore.DALSALIA.Data.Event;
using System;
using System.Collections.Generic;
namespace Sitecore.DALSALIA.Data.Context
{
    public class TransferContext
    {
        #region Events

        /// <summary>
        /// Occurs when create provider database.
        /// </summary>
        public event EventHandler<DatabaseCreatedArgs> Created;

        /// <summary>
        /// Occurs when delete if exist.
        /// </summary>
        public event EventHandler<DatabaseDeletedArgs> Deleted;

        /// <summary>
        /// Occurs when estimated.
        /// </summary>
        public event EventHandler<EstimatedArgs> Estimated;

        /// <summary>
        /// Occurs when database finalized.
        /// </summary>
        public event EventHandler<DatabaseFinalizedArgs> Finalized;

        /// <summary>
        /// Occurs when record inserted.
        /// </summary>
        public event EventHandler<RecordInsertedArgs> RecordInserted;

        /// <summary>
        /// Occurs when table copied.
        /// </summary>
        public event EventHandler<TableCopiedArgs> TableCopied;

        /// <summary>
        /// Occurs when table copying.
        /// </summary>
        public event EventHandler<TableCopyingArgs> TableCopying;

        /// <summary>
        /// Occurs when table notfound.
        /// </summary>
        public event EventHandler<TableNotFoundArgs> TableNotFound;

        /// <summary>
        /// Occurs when table skipped.
        /// </summary>
        public event EventHandler<TableCopyingArgs> TableSkipped;

        #endregion Events

        /// <summary>
        /// Gets a value indicating whether [delete target if exist].
        /// </summary>
        /// <value><c>true</c> if [delete target if exist]; otherwise, <c>false</c>.</value>
        public bool DeleteTargetIfExist { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is estimated.
        /// </summary>
        /// <value><c>true</c> if this instance is estimated; otherwise, <c>false</c>.</value>
        public bool IsEstimated { get; set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public IDictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// Gets or sets the parameters of the source provider.
        /// </summary>
        public IDictionary<string, string> SourceParameters { get; set; }

        /// <summary>
        /// Gets or sets the worker.
        /// </summary>
        /// <value>The worker.</value>
        public System.ComponentModel.BackgroundWorker Worker { get; set; }

        public TransferContext(bool deleteTargetIfExist, IDictionary<string, string> parameters)
        {
            this.DeleteTargetIfExist = deleteTargetIfExist;
            this.Parameters = parameters;
        }

        internal void OnEstimated(EstimatedArgs e)
        {
            if (Estimated != null)
            {
                Estimated(this, e);
            }
        }

        internal void OnTableCopied(object sender, TableCopiedArgs args)
        {
            if (TableCopied != null)
            {
                TableCopied(sender, args);
            }
        }

        internal void OnTableCopying(object sender, TableCopyingArgs args)
        {
            if (TableCopying != null)
            {
                TableCopying(sender, args);
            }
        }

        internal void OnTableNotFound(object sender, TableNotFoundArgs args)
        {
            if (TableNotFound != null)
            {
                TableNotFound(sender, args);
            }
        }

        internal void OnTableSkipped(object sender, TableCopiedArgs args)
        {
            if (TableSkipped != null)
            {
                TableSkipped(sender, args);
            }
        }

        internal void RegisterProviderEvents(Provider.IDbProvider provider)
        {
            provider.RecordInserted += this.RecordInserted;
            provider.Created += this.Created;
            provider.Deleted += this.Deleted;
            provider.Finalized += this.Finalized;
        }
    }
}
