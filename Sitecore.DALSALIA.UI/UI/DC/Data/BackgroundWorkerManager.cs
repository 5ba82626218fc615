/*
 * Runs database copy jobs one at a time on a single BackgroundWorker. Pending and running jobs sit
 * in one list, and its first entry is treated as the job in progress. Add appends a job and starts
 * the worker when it is idle; when a run completes, OnCompleted drops the head and either starts
 * the next job or raises Done. Each run builds a transfer context and relays its progress events
 * as this class's own events, tagged with the head job's number and a running record total, then
 * reports whether the job ended or failed. StopWorkerThread clears the queue behind the head and
 * asks the running job to cancel.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Sitecore.DALSALIA.UI.Data.Event;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.Utility;
using Sitecore.DALSALIA.Data.Event;
using Sitecore.DALSALIA.Data.Context;

namespace Sitecore.DALSALIA.UI.DC.Data
{
    public class BackgroundWorkerManager
    {
        /// <summary>
        /// Supplied by the caller and reused for every job, so only one job runs at a time.
        /// </summary>
        private readonly BackgroundWorker worker;
        /// <summary>
        /// Guards the job list in Add and StopWorkerThread and is held while most events are
        /// raised, so subscribers are not called during those queue changes.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// The head is the running job; the rest wait in arrival order.
        /// </summary>
        private readonly IList<Work> works = new List<Work>();
        public event EventHandler<WorkManagerEventArgs> Created;
        public event EventHandler<WorkManagerEventArgs> Deleted;
        public event EventHandler<WorkManagerEventArgs> Done;
        public event EventHandler<WorkManagerEventArgs> Estimated;
        public event EventHandler<WorkManagerEventArgs> Failed;
        public event EventHandler<WorkManagerEventArgs> Finalized;
        public event EventHandler<WorkManagerEventArgs> RecordInserted;
        public event EventHandler<WorkManagerEventArgs> TableCopied;
        public event EventHandler<WorkManagerEventArgs> TableCopying;
        public event EventHandler<WorkManagerEventArgs> TableNotFound;
        public event EventHandler<WorkManagerEventArgs> TableSkipped;
        public event EventHandler<WorkManagerEventArgs> TaskEnd;
        public event EventHandler<WorkManagerEventArgs> TaskStart;
        /// <summary>
        /// Counts records inserted into the table being copied; it is reported in the per-record
        /// message.
        /// </summary>
        private long count;
        /// <summary>
        /// Counts records inserted over the whole current job; it is reset when each job starts and
        /// passed with every event.
        /// </summary>
        private long totalCount;
        public bool HasTask
        {
            // True while a job runs or any job is still waiting.
            get { return worker.IsBusy || works.Count > 0; }
        }

        public BackgroundWorkerManager(BackgroundWorker worker)
        {
            this.worker = worker;
            this.worker.RunWorkerCompleted += OnCompleted;
            this.worker.DoWork += DoWork;
            // Required for the CancelAsync call in StopWorkerThread, which throws
            // InvalidOperationException when cancellation is not supported.
            this.worker.WorkerSupportsCancellation = true;
        }

        public void Add(int number, ProviderArgs source, ProviderArgs target)
        {
            Add(new Work(source, target, number));
        }

        public void Add(Work work)
        {
            lock (lockObj)
            {
                works.Add(work);

                // The worker is started only when it is idle; otherwise the job waits and
                // OnCompleted starts it later. Example: Add A, then Add B while A runs, gives the
                // list [A, B], and only A is started here.
                if (!worker.IsBusy)
                {
                    // Raised before the run starts, so the total it carries is still the previous
                    // job's; DoWork resets it afterwards.
                    InvokeTaskStart(new WorkManagerEventArgs("Task started", works[0].Number, EventArgs.Empty, totalCount));
                    worker.RunWorkerAsync(work);
                }
            }
        }

        /// <summary>
        /// Stops all tasks: the queued ones end here as failed, the running one at its next
        /// cancellation point.
        /// </summary>
        public void StopWorkerThread()
        {
            lock (lockObj)
            {
                // Index 0 stays because that job is still on the worker, and OnCompleted removes
                // it when the job finishes. Taking index 1 each time raises the Failed events in
                // arrival order.
                while (works.Count > 1)
                {
                    Work queued = works[1];
                    works.RemoveAt(1);
                    InvokeFailed(new WorkManagerEventArgs("The task was cancelled.", queued.Number, EventArgs.Empty, 0));
                }
            }
            // Called outside the lock; the running job stops only once the copy notices the
            // pending cancellation.
            worker.CancelAsync();
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // The Work passed to RunWorkerAsync by Add or OnCompleted.
            var work = e.Argument as Work;

            try
            {
                var transferContext = new TransferContext(work.TargetArgs.DeleteIfExist, work.TargetArgs.Parameters);
                transferContext.SourceParameters = work.SourceArgs.Parameters;
                transferContext.IsEstimated = true;
                // Hands the running worker to the context so the copy can reach it, for example to
                // see a cancellation request.
                transferContext.Worker = sender as BackgroundWorker;
                transferContext.RecordInserted += new EventHandler<RecordInsertedArgs>(OnRecordInserted);
                transferContext.Created += new EventHandler<DatabaseCreatedArgs>(OnDatabaseCreated);
                transferContext.Deleted += new EventHandler<DatabaseDeletedArgs>(OnDatabaseDeleted);
                transferContext.Finalized += new EventHandler<DatabaseFinalizedArgs>(OnDatabaseFinalized);
                transferContext.TableCopying += new EventHandler<TableCopyingArgs>(OnTableCopying);
                transferContext.TableCopied += new EventHandler<TableCopiedArgs>(OnTableCopied);
                transferContext.TableNotFound += new EventHandler<TableNotFoundArgs>(OnTableNotFound);
                transferContext.TableSkipped += new EventHandler<TableCopyingArgs>(OnTableSkipped);
                transferContext.Estimated += new EventHandler<EstimatedArgs>(OnEstimated);
                // Reset for each job so that event totals count only this job's records.
                totalCount = 0;

                // Each end is passed as provider and connection string joined by a colon; provider
                // "X" with connection "Y" becomes "X:Y".
                TransferUtil.CopyDatabase(string.Format("{0}:{1}", work.SourceArgs.Provider, work.SourceArgs.ConnectionString),
                                          string.Format("{0}:{1}", work.TargetArgs.Provider, work.TargetArgs.ConnectionString),
                                          transferContext);

                // Runs on the worker thread once the copy returns normally, before OnCompleted
                // runs.
                InvokeTaskEnd(new WorkManagerEventArgs("Task ended.", works[0].Number, EventArgs.Empty, totalCount));
            }
            catch (Exception ex)
            {
                // The exception is caught here, so the worker completes without an error and
                // OnCompleted still moves on to the next job. The message carries the full
                // exception text.
                InvokeFailed(new WorkManagerEventArgs(string.Format("The current task failed with error:\r\n {0}", ex.ToString()), work.Number, EventArgs.Empty, totalCount));
            }
        }

        private void InvokeDone(WorkManagerEventArgs e)
        {
            if (Done != null)
            {
                Done(this, e);
            }
        }

        private void InvokeFailed(WorkManagerEventArgs e)
        {
            if (Failed != null)
            {
                Failed(this, e);
            }
        }

        private void InvokeTaskEnd(WorkManagerEventArgs e)
        {
            if (TaskEnd != null)
            {
                lock (lockObj)
                {
                    TaskEnd(this, e);
                }
            }
        }

        private void InvokeTaskStart(WorkManagerEventArgs e)
        {
            if (TaskStart != null)
            {
                lock (lockObj)
                {
                    TaskStart(this, e);
                }
            }
        }

        private void OnCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Removes the job that just finished, which sits at the head.
            works.RemoveAt(0);
            // The next job starts straight from the completion handler. Otherwise Done is raised
            // with job number 0 and the total of the last job.
            if (!worker.IsBusy && works.Count > 0)
            {
                InvokeTaskStart(new WorkManagerEventArgs("Task started", works[0].Number, EventArgs.Empty, totalCount));
                worker.RunWorkerAsync(works[0]);
            }
            else
            {
                InvokeDone(new WorkManagerEventArgs("Done all", 0, EventArgs.Empty, totalCount));
            }
        }

        private void OnDatabaseCreated(object sender, DatabaseCreatedArgs e)
        {
            if (Created != null)
            {
                lock (lockObj)
                {
                    // The formatted script output comes first because the format string places
                    // argument 1 before the message.
                    Created(this, new WorkManagerEventArgs(string.Format("{1}Database created: {0}", e.ConnectionString, RegexUtil.FormatExecOutput(e.ScriptOutput)), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnDatabaseDeleted(object sender, DatabaseDeletedArgs e)
        {
            if (Deleted != null)
            {
                lock (lockObj)
                {
                    Deleted(this, new WorkManagerEventArgs(string.Format("{1}Database deleted: {0}", e.ConnectionString, RegexUtil.FormatExecOutput(e.ScriptOutput)), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnDatabaseFinalized(object sender, DatabaseFinalizedArgs e)
        {
            if (Finalized != null)
            {
                lock (lockObj)
                {
                    Finalized(this, new WorkManagerEventArgs(string.Format("{1}Database finalized: {0}", e.ConnectionString, RegexUtil.FormatExecOutput(e.ScriptOutput)), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnEstimated(object sender, EstimatedArgs e)
        {
            if (Estimated != null)
            {
                lock (lockObj)
                {
                    Estimated(this, new WorkManagerEventArgs(string.Format("{0} records will be copied", e.TotalCount), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnRecordInserted(object sender, RecordInsertedArgs e)
        {
            // Both counters grow by one for each record. After a 5-record first table and 3
            // records into the second table, count is 3 and totalCount is 8.
            count++;
            totalCount++;

            if (RecordInserted != null)
            {
                lock (lockObj)
                {
                    // The message names the record by the value of its first field.
                    RecordInserted(this, new WorkManagerEventArgs(string.Format("\tProcessed records: {0}. Current: {1}", count, e.Record.Fields[0].Value.ToString()), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnTableCopied(object sender, TableCopiedArgs e)
        {
            if (TableCopied != null)
            {
                lock (lockObj)
                {
                    TableCopied(this, new WorkManagerEventArgs(string.Format("Copied table: {0}", e.Table.Name), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnTableCopying(object sender, TableCopyingArgs e)
        {
            if (TableCopying != null)
            {
                lock (lockObj)
                {
                    // Resets the per-table counter before the new table's first record, so the
                    // per-record messages count from 1 again.
                    count = 0;
                    TableCopying(this, new WorkManagerEventArgs(string.Format("Copying table: {0}, records count: {1}", e.Table.Name, e.Table.Count()), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnTableNotFound(object sender, TableNotFoundArgs e)
        {
            if (TableNotFound != null)
            {
                lock (lockObj)
                {
                    TableNotFound(this, new WorkManagerEventArgs(string.Format("Table: {0} is not found", e.TableName), works[0].Number, e, totalCount));
                }
            }
        }

        private void OnTableSkipped(object sender, TableCopyingArgs e)
        {
            if (TableSkipped != null)
            {
                lock (lockObj)
                {
                    TableSkipped(this, new WorkManagerEventArgs(string.Format("Table: {0} was skipped", e.Table.Name), works[0].Number, e, totalCount));
                }
            }
        }
    }
}
