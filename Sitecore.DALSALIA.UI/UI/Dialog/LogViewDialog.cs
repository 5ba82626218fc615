/*
 * Shows one task of the monitor: its description, state, progress and the log gathered so far.
 * While it is open it follows the task through the worker manager's events. They arrive on the
 * worker thread, so each one is passed to the dialog's thread with BeginInvoke, never Invoke,
 * because the monitor may hold its lock while raising them. Record events only refresh the one
 * "Processed records" line at the end of the log.
 */
namespace Sitecore.DALSALIA.UI.Dialog
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using Sitecore.DALSALIA.UI.Data.Event;
  using Sitecore.DALSALIA.UI.DC.Data;
  using Sitecore.DALSALIA.UI.DC.Data.Event;
  using Sitecore.DALSALIA.UI.DC.Utils;
  using Sitecore.DALSALIA.UI.Properties;

  /// <summary>
  /// Subscribes to the manager in the constructor and unsubscribes in OnFormClosed; every handler
  /// ignores events whose Number isn't detail.CurrentTask.
  /// </summary>
  public class LogViewDialog : Form
  {
    private readonly ProgressDatail detail;
    /// <summary>
    /// Guards recordMessage, recordCurrent and recordPending, which the worker thread writes and
    /// the UI thread reads.
    /// </summary>
    private readonly object recordLock = new object();
    private string recordMessage;
    private long recordCurrent;
    /// <summary>
    /// True from the moment a ShowRecord is posted until it runs. For example, 500 record events
    /// before the UI thread catches up post one ShowRecord, which shows only the 500th message.
    /// </summary>
    private bool recordPending;

    /// <summary>
    /// True while the last line of the log is the "Processed records" line, which has no line
    /// break after it.
    /// </summary>
    private bool recordLine;

    private Label lbDescription;
    private Label lbState;
    private ProgressBar pbProgress;
    private RichTextBox rtbLog;
    private Button btnClose;

    public LogViewDialog(ProgressDatail detail)
    {
      this.detail = detail;
      InitializeComponent();

      // Line breaks written as "\n\r" are reordered to "\r\n" so the label breaks lines correctly.
      lbDescription.Text = (detail.Description ?? string.Empty).Replace("\n\r", "\r\n");
      rtbLog.Text = detail.BeforeLog ?? string.Empty;
      pbProgress.Maximum = ToInt(detail.ProgressMax);
      ShowState(detail.TaskState);

      // A completed task shows a full bar, a failed one the step it failed at, and any other state
      // starts at zero.
      if (detail.TaskState == TaskState.COMPLETED)
      {
        pbProgress.Value = pbProgress.Maximum;
      }
      else if (detail.TaskState == TaskState.FAILED)
      {
        SetProgress(detail.FailedStep);
      }

      // The handle exists before the first event arrives, so no event is posted into nothing.
      CreateHandle();

      BackgroundWorkerManager manager = detail.WorkManager;
      manager.TaskStart += OnTaskStart;
      manager.TaskEnd += OnTaskEnd;
      manager.Failed += OnFailed;
      manager.RecordInserted += OnRecordInserted;
      manager.Created += OnLogged;
      manager.Deleted += OnLogged;
      manager.Finalized += OnLogged;
      manager.Estimated += OnLogged;
      manager.TableCopying += OnLogged;
      manager.TableCopied += OnLogged;
      manager.TableNotFound += OnLogged;
      manager.TableSkipped += OnLogged;
    }

    /// <summary>
    /// The monitor raises this with the task's estimated record count.
    /// </summary>
    public void OnProgressChanged(object sender, ProgressChangedArgs e)
    {
      // Runs on the UI thread; ToInt keeps a count beyond int range from overflowing the bar's
      // Maximum.
      Post(delegate { pbProgress.Maximum = ToInt(e.MaxCount); });
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      // Removing every handler stops the manager from calling into the closed dialog; any call
      // already under way is dropped by Post.
      BackgroundWorkerManager manager = detail.WorkManager;
      manager.TaskStart -= OnTaskStart;
      manager.TaskEnd -= OnTaskEnd;
      manager.Failed -= OnFailed;
      manager.RecordInserted -= OnRecordInserted;
      manager.Created -= OnLogged;
      manager.Deleted -= OnLogged;
      manager.Finalized -= OnLogged;
      manager.Estimated -= OnLogged;
      manager.TableCopying -= OnLogged;
      manager.TableCopied -= OnLogged;
      manager.TableNotFound -= OnLogged;
      manager.TableSkipped -= OnLogged;
      base.OnFormClosed(e);
    }

    private void OnTaskStart(object sender, WorkManagerEventArgs e)
    {
      OnTaskEvent(e, TaskState.EXECUTING);
    }

    private void OnTaskEnd(object sender, WorkManagerEventArgs e)
    {
      OnTaskEvent(e, TaskState.COMPLETED);
    }

    private void OnFailed(object sender, WorkManagerEventArgs e)
    {
      OnTaskEvent(e, TaskState.FAILED);
    }

    private void OnLogged(object sender, WorkManagerEventArgs e)
    {
      if (e.Number == detail.CurrentTask)
      {
        Post(delegate { AppendLog(e.Message); });
      }
    }

    private void OnTaskEvent(WorkManagerEventArgs e, TaskState state)
    {
      if (e.Number == detail.CurrentTask)
      {
        Post(delegate
               {
                 AppendLog(e.Message);
                 ShowState(state);
                 // Completion fills the bar even if TotalCurrent falls short of the estimate;
                 // other states show TotalCurrent, clamped by SetProgress.
                 if (state == TaskState.COMPLETED)
                 {
                   pbProgress.Value = pbProgress.Maximum;
                 }
                 else
                 {
                   SetProgress(e.TotalCurrent);
                 }
               });
      }
    }

    /// <summary>
    /// Keeps only the newest record message; one pending refresh shows it.
    /// </summary>
    private void OnRecordInserted(object sender, WorkManagerEventArgs e)
    {
      if (e.Number != detail.CurrentTask)
      {
        return;
      }

      lock (recordLock)
      {
        recordMessage = e.Message;
        recordCurrent = e.TotalCurrent;
        // A refresh is already queued, so storing the newer values is enough; the queued
        // ShowRecord will read them.
        if (recordPending)
        {
          return;
        }
        recordPending = true;
      }

      // Posted outside the lock so the worker never holds recordLock while calling into the UI.
      Post(ShowRecord);
    }

    private void ShowRecord()
    {
      string message;
      long current;
      lock (recordLock)
      {
        message = recordMessage;
        current = recordCurrent;
        // Clearing the flag inside the same lock means any event after this read queues a fresh
        // refresh instead of being lost.
        recordPending = false;
      }

      // The first record message is appended without a line break; later ones overwrite that same
      // last line.
      if (recordLine)
      {
        RichTextBoxUtil.ChangeLastLine(rtbLog, message);
      }
      else
      {
        rtbLog.AppendText(message);
        recordLine = true;
      }
      SetProgress(current);
    }

    private void AppendLog(string message)
    {
      // Empty or whitespace-only messages add nothing, so the log gets no blank lines.
      if (string.IsNullOrEmpty(message) || message.Trim().Length == 0)
      {
        return;
      }

      // Ends the open record line first, so this message starts on its own line and the next
      // record event appends a fresh record line.
      if (recordLine)
      {
        rtbLog.AppendText("\r\n");
        recordLine = false;
      }
      rtbLog.AppendText(message + "\r\n");
    }

    private void ShowState(TaskState state)
    {
      lbState.Text = "Status: " + state;
    }

    private void SetProgress(long value)
    {
      // Example: value 150 with Maximum 100 shows 100; a negative value shows 0.
      pbProgress.Value = Math.Min(pbProgress.Maximum, ToInt(value));
    }

    private static int ToInt(long value)
    {
      // Example: 3,000,000,000 becomes int.MaxValue and -5 becomes 0.
      return (int) Math.Max(0, Math.Min(int.MaxValue, value));
    }

    /// <summary>
    /// Events that arrive once the dialog is closed are dropped.
    /// </summary>
    private void Post(MethodInvoker action)
    {
      try
      {
        // The check skips posting once the dialog is gone; the catch covers a handle destroyed
        // between the check and BeginInvoke.
        if (IsHandleCreated && !IsDisposed)
        {
          BeginInvoke(action);
        }
      }
      catch (InvalidOperationException)
      {
      }
    }

    /// <summary>
    /// Close is both the accept and the cancel button, so Enter and Esc both close the dialog.
    /// </summary>
    private void InitializeComponent()
    {
      this.lbDescription = new Label();
      this.lbState = new Label();
      this.pbProgress = new ProgressBar();
      this.rtbLog = new RichTextBox();
      this.btnClose = new Button();
      this.SuspendLayout();
      // 
      // lbDescription
      // 
      this.lbDescription.Location = new Point(12, 9);
      this.lbDescription.Name = "lbDescription";
      this.lbDescription.Size = new Size(610, 52);
      this.lbDescription.TabIndex = 0;
      // 
      // lbState
      // 
      this.lbState.AutoSize = true;
      this.lbState.Location = new Point(12, 66);
      this.lbState.Name = "lbState";
      this.lbState.TabIndex = 1;
      // 
      // pbProgress
      // 
      this.pbProgress.Location = new Point(12, 86);
      this.pbProgress.Name = "pbProgress";
      this.pbProgress.Size = new Size(610, 18);
      this.pbProgress.TabIndex = 2;
      // 
      // rtbLog
      // 
      this.rtbLog.Location = new Point(12, 112);
      this.rtbLog.Name = "rtbLog";
      this.rtbLog.ReadOnly = true;
      this.rtbLog.Size = new Size(610, 280);
      this.rtbLog.TabIndex = 3;
      this.rtbLog.WordWrap = false;
      // 
      // btnClose
      // 
      this.btnClose.DialogResult = DialogResult.Cancel;
      this.btnClose.Location = new Point(547, 402);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new Size(75, 23);
      this.btnClose.TabIndex = 4;
      this.btnClose.Text = Resources.CLOSE;
      this.btnClose.UseVisualStyleBackColor = true;
      // 
      // LogViewDialog
      // 
      this.AcceptButton = this.btnClose;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.btnClose;
      this.ClientSize = new Size(634, 437);
      this.Controls.Add(this.lbDescription);
      this.Controls.Add(this.lbState);
      this.Controls.Add(this.pbProgress);
      this.Controls.Add(this.rtbLog);
      this.Controls.Add(this.btnClose);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "LogViewDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = Resources.TASKSUMMARY;
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
