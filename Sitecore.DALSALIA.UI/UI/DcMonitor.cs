/*
 * Keeps one grid row per queued migration job and updates it from events raised by a
 * BackgroundWorkerManager wrapped around the form's single BackgroundWorker. A job enters through
 * the wizard, which adds a Waiting row and gives that row's index to the manager. Every later
 * event carries the index back in e.Number, so grid rows and manager tasks must stay in step.
 * Handlers take lockObj and do nothing once IsClosed is set. They write status, log text and
 * counts into the row, then recount the summary labels and tray tooltip from the Status column.
 * Closing while jobs are pending only hides the window to the tray.
 */
namespace Sitecore.DALSALIA.UI
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Text;
  using System.Threading;
  using System.Windows.Forms;
  using Sitecore.DALSALIA.Data;
  using Sitecore.DALSALIA.Data.Event;
  using Sitecore.DALSALIA.UI.Data.Event;
  using Sitecore.DALSALIA.UI.DC.Data;
  using Sitecore.DALSALIA.UI.DC.Data.Event;
  using Sitecore.DALSALIA.UI.Dialog;
  using Sitecore.DALSALIA.UI.Message;
  using Sitecore.DALSALIA.UI.Properties;
  using MessageBox = Sitecore.DALSALIA.UI.Message.MessageBox;

  public class DcMonitor : Form
{
    /// <summary>
    /// Cells are looked up by these names, so each must equal the Name given to its column in
    /// InitializeComponent.
    /// </summary>
    private static readonly string actionColumn = "Action";
    private static readonly string statusColumn = "Status";
    private static readonly string progressColumn = "Progress";
    private static readonly string messageColumn = "Message";
    private static readonly string logColumn = "Log";
    private static readonly string tablesCountColumn = "TablesCount";
    private static readonly string failedColumn = "Failed";
    private readonly BackgroundWorkerManager workerManager;
    /// <summary>
    /// Serializes the manager's event handlers, row creation, activation and log-dialog setup
    /// against one another.
    /// </summary>
    private readonly object lockObj = new object();

    /// <summary>
    /// Log dialogs opened from the grid subscribe here; OnEstimated raises it with the task's total
    /// count.
    /// </summary>
    public EventHandler<ProgressChangedArgs> ProgressChanged;

    /// <summary>
    /// Set only by miClose_Click when it closes with no active tasks, so events arriving afterwards
    /// are ignored.
    /// </summary>
    private bool IsClosed;

    /// <summary>
    /// Last percent shown for the running task, so the label and tray text are rewritten only when
    /// the whole-number percent changes.
    /// </summary>
    private int currentPercent;
    
    /// <summary>
    /// Recomputed by UpdateSummary: true while any row is Waiting or the manager still has a task;
    /// decides whether closing the form only hides it.
    /// </summary>
    private bool hasActiveTasks;

    private IContainer components;
    private Panel panel1;
    private PictureBox pbLogo;
    private Label lbSuccess;
    private Label lbProgress;
    private Label lbTitle;
    private Label lbFail;
    private Label label8;
    private Button btnStop;
    private Button button2;
    private Button btnClose;
    private Label lbWait;
    private BackgroundWorker migrationWorker;
    public DataGridView dgTask;
    private Label lbTotal;
    private NotifyIcon niTray;
    private ContextMenuStrip cmTray;
    private ToolStripMenuItem miOpenMonitor;
    private ToolStripMenuItem miClose;
    private ToolStripMenuItem miStop;
    private ToolStripSeparator toolStripSeparator1;
    private DataGridViewImageColumn Progress;
    private DataGridViewTextBoxColumn Action;
    private DataGridViewTextBoxColumn Status;
    private DataGridViewLinkColumn Message;
    private DataGridViewTextBoxColumn Log;
    private DataGridViewTextBoxColumn TablesCount;
    private DataGridViewTextBoxColumn Failed;

    public DcMonitor()
    {
      InitializeComponent();
      Icon = Resources.data_time;

      niTray.Icon = Icon;
      niTray.Visible = false;

      miOpenMonitor.Image = Resources.data_view;
      miClose.Image = Resources.exit;
      miStop.Image = Resources.data_delete;

      // Turns off the WinForms cross-thread check, so the handlers below write to controls
      // directly without Invoke.
      CheckForIllegalCrossThreadCalls = false;

      // The seven transfer events only append their message to the row's log; the remaining events
      // also change status, progress or the summary.
      workerManager = new BackgroundWorkerManager(migrationWorker);
      workerManager.Created += new EventHandler<WorkManagerEventArgs>(OnTransferEvent);
      workerManager.Deleted += new EventHandler<WorkManagerEventArgs>(OnTransferEvent);
      workerManager.Finalized += new EventHandler<WorkManagerEventArgs>(OnTransferEvent);
      workerManager.TableCopying += new EventHandler<WorkManagerEventArgs>(OnTransferEvent);
      workerManager.TableCopied += new EventHandler<WorkManagerEventArgs>(OnTransferEvent);
      workerManager.TableNotFound += new EventHandler<WorkManagerEventArgs>(OnTransferEvent);
      workerManager.TableSkipped += new EventHandler<WorkManagerEventArgs>(OnTransferEvent);
      workerManager.TaskStart += new EventHandler<WorkManagerEventArgs>(OnTaskStart);
      workerManager.TaskEnd += new EventHandler<WorkManagerEventArgs>(OnTaskEnd);
      workerManager.Estimated += new EventHandler<WorkManagerEventArgs>(OnEstimated);
      workerManager.Failed += new EventHandler<WorkManagerEventArgs>(OnFailed);
      workerManager.RecordInserted += new EventHandler<WorkManagerEventArgs>(OnRecordInserted);
      workerManager.Done += new EventHandler<WorkManagerEventArgs>(OnDoneAll);
    }

    #region DC Event Handlers

    /// <summary>
    /// Called from OnTaskEnd under the lock; marks the row Completed and disables both stop
    /// controls because no job is running now.
    /// </summary>
    public void OnTaskEnded(object sender, WorkManagerEventArgs e)
    {
      DataGridViewRow row = dgTask.Rows[e.Number];
      row.Cells[statusColumn].Value = Resources.COMPLETED;
      row.Cells[statusColumn].Style.ForeColor = Color.Green;
      row.Cells[progressColumn].Value = Resources.done;
      pbLogo.Image = Resources.progress_stop;

      lbProgress.Text = Resources.COMPLETED;
      btnStop.Enabled = false;
      miStop.Enabled = false;
    }

    public void OnTaskStarted(object sender, WorkManagerEventArgs e)
    {
      Bitmap image = Resources.execute;
      image.MakeTransparent();

      DataGridViewRow row = dgTask.Rows[e.Number];
      row.Cells[progressColumn].Value = image;
      row.Cells[messageColumn].Value = "View log...";

      row.Cells[statusColumn].Value = Resources.EXECUTING;
      row.Cells[statusColumn].Style.ForeColor = Color.Blue;
      pbLogo.Image = Resources.progress_large;

      string actionString = (string) row.Cells[actionColumn].Value;
      // UpdateGrid joins the Action text with "\n\r", so splitting into at most two parts and
      // taking the first yields the "source --> target" provider line.
      lbTitle.Text = actionString.Split(new string[] {"\n\r"}, 2, StringSplitOptions.None)[0];
      lbProgress.Text = Resources.ESTIMATING;

      btnClose.Text = Resources.HIDE;

      btnStop.Enabled = true;
      miStop.Enabled = true;
    }

    #endregion

    #region By DC Tasks

    /// <summary>
    /// The row is added before queuing so that the index the manager reports back already exists in
    /// the grid.
    /// </summary>
    internal void ProcessWizardResult(DCWizard wizard)
    {
      niTray.Visible = true;

      int number = UpdateGrid(wizard);

      workerManager.Add(number, wizard.SourceArgs, wizard.TargetArgs);
    }

    #endregion

    #region Init

    protected override void OnActivated(EventArgs e)
    {
      lock (lockObj)
      {
        base.OnActivated(e);
      }
    }

    /// <summary>
    /// A null or empty info shows the completed and failed label texts; otherwise info follows the
    /// prefix. Text over 63 characters keeps its first 59 plus "...", 62 in all.
    /// </summary>
    private void BuildTrayStatistic(string info)
    {
      StringBuilder data = new StringBuilder(Resources.MONITORE);

      if (string.IsNullOrEmpty(info))
      {
        data.AppendFormat(":\r\n   {0}", lbSuccess.Text);
        data.AppendFormat("\r\n   {0}", lbFail.Text);
        data.Append(info);
      }
      else
      {
        data.Append(info);
      }

      if (data.Length > 63)
      {
        niTray.Text = data.ToString(0, 59) + "...";
        return;
      }

      niTray.Text = data.ToString();
    }

    #endregion

    #region By UI Operation

    /// <summary>
    /// Returns whether the user confirmed the stop; miClose_Click only waits and closes when it is
    /// true.
    /// </summary>
    private bool CancelJob()
    {
      if (DialogResult.Yes == MessageBox.Confirmation(Resources.STOP_MESSAGE))
      {
        workerManager.StopWorkerThread();

        btnStop.Enabled = false;
        miStop.Enabled = false;

        return true;
      }

      return false;
    }

    /// <summary>
    /// While tasks are active the close is cancelled and the window goes to the tray instead.
    /// </summary>
    private void DcMonitore_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (hasActiveTasks)
      {
        e.Cancel = true;

        HideAndNotify();
      }
    }

    private void HideAndNotify()
    {
      Hide();
      // Called directly so the tray's Open Monitor item is enabled once the window is hidden.
      btnClose_VisibleChanged(this, EventArgs.Empty);

      niTray.ShowBalloonTip(2000, Resources.DATABASE_CONVERSION, Resources.RUNNING_IN_BACKGROUND, ToolTipIcon.Info);
    }

    #endregion

    #region By DC Event Processor

    /// <summary>
    /// Callers already hold lockObj. Blank messages are skipped; otherwise the message and a line
    /// break are appended to the hidden Log cell, with an empty cell treated as empty text.
    /// </summary>
    private void OnDetailsChanged(object sender, WorkManagerEventArgs e)
    {
      if (e.Message.IsBlank())
      {
        return;
      }

      DataGridViewCell logCell = dgTask.Rows[e.Number].Cells[logColumn];
      logCell.Value = logCell.Value + e.Message + "\r\n";
    }

    /// <summary>
    /// Recounts the summary once the manager reports that all work is done.
    /// </summary>
    private void OnDoneAll(object sender, WorkManagerEventArgs e)
    {
      lock (lockObj)
      {
        if (IsClosed)
        {
          return;
        }

        UpdateSummary();
      }
    }

    /// <summary>
    /// Stores the estimated total in the hidden TablesCount cell, which the percent calculations
    /// divide by, then passes it to any open log dialogs.
    /// </summary>
    private void OnEstimated(object sender, WorkManagerEventArgs e)
    {
      lock (lockObj)
      {
        if (IsClosed)
        {
          return;
        }

        dgTask.Rows[e.Number].Cells[tablesCountColumn].Value = ((EstimatedArgs) e.InnerArgs).TotalCount;
        ProgressMaxUpdate(e.Number);
      }
    }

    /// <summary>
    /// Records TotalCurrent in the hidden Failed cell and reports the failure point as a percent of
    /// the estimate. For example, 250 of 1000 gives 25; with no estimate it shows 0.
    /// </summary>
    private void OnFailed(object sender, WorkManagerEventArgs e)
    {
      lock (lockObj)
      {
        if (IsClosed)
        {
          return;
        }

        OnDetailsChanged(sender, e);

        DataGridViewRow row = dgTask.Rows[e.Number];
        row.Cells[statusColumn].Value = Resources.FAILED;
        row.Cells[statusColumn].Style.ForeColor = Color.OrangeRed;
        row.Cells[progressColumn].Value = Resources.fail;

        row.Cells[failedColumn].Value = e.TotalCurrent;
        pbLogo.Image = Resources.progress_stop;
        var totalCount = (long?) dgTask.Rows[e.Number].Cells[tablesCountColumn].Value ?? 0L;

        if (totalCount <= 0)
        {
          lbProgress.Text = Resources.FAILEDON.FormatWith("0");
        }
        else
        {
          lbProgress.Text = Resources.FAILEDON.FormatWith((int) (e.TotalCurrent*100d/totalCount));
        }

        btnStop.Enabled = false;
        miStop.Enabled = false;

        UpdateSummary();
      }
    }

    /// <summary>
    /// Copies the delegate before testing it. Taking lockObj again here works because OnEstimated
    /// already holds it and C# lock is re-entrant on the same thread.
    /// </summary>
    private void OnProgressChanged(object sender, ProgressChangedArgs e)
    {
      EventHandler<ProgressChangedArgs> handler = ProgressChanged;

      if (handler != null)
      {
        lock (lockObj)
        {
          handler(this, e);
        }
      }
    }

    /// <summary>
    /// Percent is TotalCurrent*100/total in double, then truncated: for example, 37 of 200 gives
    /// 18.5, shown as 18.
    /// </summary>
    private void OnRecordInserted(object sender, WorkManagerEventArgs e)
    {
      lock (lockObj)
      {
        if (IsClosed)
        {
          return;
        }

        var totalCount= (long?) dgTask.Rows[e.Number].Cells[tablesCountColumn].Value ?? 0L;
        var newPercent = (int) (e.TotalCurrent*100d/totalCount);
        
        if (currentPercent != newPercent)
        {
          lbProgress.Text = Resources.PROCESSED.FormatWith(newPercent);
          BuildTrayStatistic(":\r\n   {0}:{1}%".FormatWith(lbTitle.Text, newPercent));
          currentPercent = newPercent;
        }
      }
    }

    /// <summary>
    /// Order matters: the final message is logged, then the row is marked Completed, then the
    /// recount sees the new status.
    /// </summary>
    private void OnTaskEnd(object sender, WorkManagerEventArgs e)
    {
      lock (lockObj)
      {
        if (IsClosed)
        {
          return;
        }

        OnDetailsChanged(sender, e);
        OnTaskEnded(sender, e);
        UpdateSummary();
      }
    }

    /// <summary>
    /// Resetting currentPercent ensures the first record of a new task always redraws the progress
    /// text.
    /// </summary>
    private void OnTaskStart(object sender, WorkManagerEventArgs e)
    {
      lock (lockObj)
      {
        if (IsClosed)
        {
          return;
        }

        currentPercent = -1;
        OnDetailsChanged(sender, e);
        OnTaskStarted(sender, e);
        
        UpdateSummary();
      }
    }

    private void OnTransferEvent(object sender, WorkManagerEventArgs e)
    {
      lock (lockObj)
      {
        if (IsClosed)
        {
          return;
        }

        OnDetailsChanged(sender, e);
      }
    }

    /// <summary>
    /// Reads the total from the TablesCount cell, using 0 when no estimate has been stored yet.
    /// </summary>
    private void ProgressMaxUpdate(int rowIndex)
    {
      long result = (long?) dgTask.Rows[rowIndex].Cells[tablesCountColumn].Value ?? 0;

      OnProgressChanged(this, new ProgressChangedArgs(result));
    }

    #endregion

    #region GUI Event Handler

    /// <summary>
    /// With AllowUserToAddRows off there is no placeholder row, so the last row is the one just
    /// added. Its index is returned as the task number, and Total shows index + 1.
    /// </summary>
    private int UpdateGrid(DCWizard wizard)
    {
      lock (lockObj)
      {
        dgTask.Rows.Add(1);
        int n = dgTask.Rows.Count - 1;
        DataGridViewRow row = dgTask.Rows[n];

        row.Cells[progressColumn].Value = Resources.wait;
        row.Cells[actionColumn].Value = "{0} --> {1}\n\rSource Connection: {2}\n\rTarget Connection: {3}".FormatWith(
          wizard.SourceArgs.Provider, wizard.TargetArgs.Provider, wizard.SourceArgs.ConnectionString,
          wizard.TargetArgs.ConnectionString);
        row.Cells[statusColumn].Value = Resources.WAITING;
        row.Cells[statusColumn].Style.ForeColor = Color.Orange;
        row.Selected = true;
        // Mono does not grow the row to the Action text's lines by itself, and draws no text in a
        // row too low for it.
        dgTask.AutoResizeRow(n);

        lbTotal.Text = Resources.TOTAL_TASK.FormatWith(n + 1);
        UpdateSummary();
        return n;
      }
    }

    /// <summary>
    /// Counts rows by comparing the lowercased Status text with the lowercased TaskState names.
    /// Executing rows, and any status that matches none of these names, count nowhere.
    /// </summary>
    private void UpdateSummary()
    {
      int errorCount = 0;
      int waitingCount = 0;
      int completedCount = 0;

      foreach (DataGridViewRow row in dgTask.Rows)
      {
        string text = ((string) row.Cells[statusColumn].Value ?? string.Empty).ToLower();

        if (string.IsNullOrEmpty(text))
        {
          continue;
        }

        if (text == TaskState.WAITING.ToString().ToLower())
        {
          waitingCount++;
        }
        else if (text == TaskState.FAILED.ToString().ToLower())
        {
          errorCount++;
        }
        else if (text == TaskState.COMPLETED.ToString().ToLower())
        {
          completedCount++;
        }
      }

      hasActiveTasks = waitingCount > 0 || workerManager.HasTask;

      lbWait.Text = Resources.WAIT_TASK.FormatWith(waitingCount);
      lbSuccess.Text = Resources.SUCCESS_TASK.FormatWith(completedCount);
      lbFail.Text = Resources.FAIL_TASK.FormatWith(errorCount);
      
      BuildTrayStatistic(null);
      // button3_Click compares this text with Resources.CLOSE to decide between closing and
      // hiding.
      btnClose.Text = workerManager.HasTask ? Resources.HIDE : Resources.CLOSE;
    }

    /// <summary>
    /// Pumps the message loop while spinning, so worker events can still be handled until the
    /// manager has no task.
    /// </summary>
    private void WaitForCompletion()
    {
      while (workerManager.HasTask)
      {
        Application.DoEvents();
        Thread.Sleep(0);
      }
    }

    /// <summary>
    /// The Open Monitor menu item is usable only while the window is hidden.
    /// </summary>
    private void btnClose_VisibleChanged(object sender, EventArgs e)
    {
      miOpenMonitor.Enabled = !Visible;
    }

    private void button1_Click(object sender, EventArgs e)
    {
      CancelJob();
    }

    #endregion

    private void button2_Click(object sender, EventArgs e)
    {
      DCWizard dialog = new DCWizard();

      if (dialog.ShowDialog() != DialogResult.OK)
      {
        return;
      }

      ProcessWizardResult(dialog);
    }

    private void button3_Click(object sender, EventArgs e)
    {
      if (btnClose.Text == Resources.CLOSE)
      {
        Close();
        return;
      }

      HideAndNotify();
    }

    /// <summary>
    /// Index 3 is the Message link column, the fourth column added to the grid; a negative row
    /// index means the header row was clicked.
    /// </summary>
    private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.ColumnIndex != 3 || e.RowIndex <= -1)
      {
        return;
      }

      LogViewDialog dialog = null;

      lock (lockObj)
      {
        var progressMax = (long?) dgTask.Rows[e.RowIndex].Cells[tablesCountColumn].Value ?? 0L;
        var failedOn = (long?) dgTask.Rows[e.RowIndex].Cells[failedColumn].Value ?? 0L;
        // Parsing ignores case but requires the Status text to be a TaskState name.
        var taskState = (TaskState) Enum.Parse(typeof (TaskState), (string) dgTask.Rows[e.RowIndex].Cells[statusColumn].Value, true);
        ProgressDatail progressDatail = new ProgressDatail(e.RowIndex, (string) dgTask[logColumn, e.RowIndex].Value, (string) dgTask[actionColumn, e.RowIndex].Value, workerManager);
        progressDatail.ProgressMax = progressMax;
        progressDatail.TaskState = taskState;
        progressDatail.FailedStep = failedOn;

        dialog = new LogViewDialog(progressDatail);
        // The dialog receives progress only while it is shown; it is unsubscribed once ShowDialog
        // returns.
        ProgressChanged += dialog.OnProgressChanged;
      }

      dialog.ShowDialog();
      ProgressChanged -= dialog.OnProgressChanged;
    }

    /// <summary>
    /// Exit program
    /// </summary>
    private void miClose_Click(object sender, EventArgs e)
    {
      // With nothing active, the form closes and IsClosed blocks later events. Otherwise the user
      // must confirm the stop, and the form closes only after the manager has no task left.
      if (!hasActiveTasks)
      {
        Close();
        IsClosed = true;
        return;
      }

      if (CancelJob())
      {
        WaitForCompletion();
        Close();
      }
    }

    /// <summary>
    /// Open Data Transfer Tool Monitor
    /// </summary>
    private void miOpenMonitore_Click(object sender, EventArgs e)
    {
      Show();
    }

    private void niTray_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      Show();
    }

    /// <summary>
    /// Disposes the designer container, which owns the tray icon and its menu.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Designer layout: the hidden Log, TablesCount and Failed columns hold per-task data, and the
    /// worker is set to report progress and allow cancellation.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof (DcMonitor));
      DataGridViewCellStyle rowsCellStyle = new DataGridViewCellStyle();
      this.panel1 = new Panel();
      this.lbTotal = new Label();
      this.lbWait = new Label();
      this.lbFail = new Label();
      this.lbSuccess = new Label();
      this.lbProgress = new Label();
      this.lbTitle = new Label();
      this.pbLogo = new PictureBox();
      this.label8 = new Label();
      this.dgTask = new DataGridView();
      this.btnStop = new Button();
      this.button2 = new Button();
      this.btnClose = new Button();
      this.migrationWorker = new BackgroundWorker();
      this.niTray = new NotifyIcon(this.components);
      this.cmTray = new ContextMenuStrip(this.components);
      this.miOpenMonitor = new ToolStripMenuItem();
      this.miStop = new ToolStripMenuItem();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.miClose = new ToolStripMenuItem();
      this.Progress = new DataGridViewImageColumn();
      this.Action = new DataGridViewTextBoxColumn();
      this.Status = new DataGridViewTextBoxColumn();
      this.Message = new DataGridViewLinkColumn();
      this.Log = new DataGridViewTextBoxColumn();
      this.TablesCount = new DataGridViewTextBoxColumn();
      this.Failed = new DataGridViewTextBoxColumn();
      this.panel1.SuspendLayout();
      ((ISupportInitialize) (this.pbLogo)).BeginInit();
      ((ISupportInitialize) (this.dgTask)).BeginInit();
      this.cmTray.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.BackColor = Color.White;
      this.panel1.Controls.Add(this.lbTotal);
      this.panel1.Controls.Add(this.lbWait);
      this.panel1.Controls.Add(this.lbFail);
      this.panel1.Controls.Add(this.lbSuccess);
      this.panel1.Controls.Add(this.lbProgress);
      this.panel1.Controls.Add(this.lbTitle);
      this.panel1.Controls.Add(this.pbLogo);
      this.panel1.Dock = DockStyle.Top;
      this.panel1.Location = new Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(754, 77);
      this.panel1.TabIndex = 0;
      // 
      // lbTotal
      // 
      this.lbTotal.AutoSize = true;
      this.lbTotal.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (204)));
      this.lbTotal.ForeColor = SystemColors.Desktop;
      this.lbTotal.Location = new Point(627, 9);
      this.lbTotal.Name = "lbTotal";
      this.lbTotal.Size = new Size(43, 13);
      this.lbTotal.TabIndex = 13;
      this.lbTotal.Text = "Total: 0";
      // 
      // lbWait
      // 
      this.lbWait.AutoSize = true;
      this.lbWait.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (204)));
      this.lbWait.ForeColor = SystemColors.Desktop;
      this.lbWait.Location = new Point(628, 25);
      this.lbWait.Name = "lbWait";
      this.lbWait.Size = new Size(55, 13);
      this.lbWait.TabIndex = 7;
      this.lbWait.Text = "Waiting: 0";
      // 
      // lbFail
      // 
      this.lbFail.AutoSize = true;
      this.lbFail.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (204)));
      this.lbFail.ForeColor = SystemColors.Desktop;
      this.lbFail.Location = new Point(628, 56);
      this.lbFail.Name = "lbFail";
      this.lbFail.Size = new Size(41, 13);
      this.lbFail.TabIndex = 6;
      this.lbFail.Text = "Error: 0";
      // 
      // lbSuccess
      // 
      this.lbSuccess.AutoSize = true;
      this.lbSuccess.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (204)));
      this.lbSuccess.ForeColor = SystemColors.Desktop;
      this.lbSuccess.Location = new Point(628, 41);
      this.lbSuccess.Name = "lbSuccess";
      this.lbSuccess.Size = new Size(69, 13);
      this.lbSuccess.TabIndex = 5;
      this.lbSuccess.Text = "Completed: 0";
      // 
      // lbProgress
      // 
      this.lbProgress.Location = new Point(72, 41);
      this.lbProgress.Name = "lbProgress";
      this.lbProgress.Size = new Size(494, 22);
      this.lbProgress.TabIndex = 3;
      this.lbProgress.Text = "Description of the task...";
      // 
      // lbTitle
      // 
      this.lbTitle.AutoSize = true;
      this.lbTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte) (204)));
      this.lbTitle.Location = new Point(72, 28);
      this.lbTitle.Name = "lbTitle";
      this.lbTitle.Size = new Size(125, 13);
      this.lbTitle.TabIndex = 2;
      this.lbTitle.Text = "SQLServer -> SQLServer";
      // 
      // pbLogo
      // 
      this.pbLogo.InitialImage = ((Image) (resources.GetObject("pbLogo.InitialImage")));
      this.pbLogo.Location = new Point(12, 12);
      this.pbLogo.Name = "pbLogo";
      this.pbLogo.Size = new Size(54, 55);
      this.pbLogo.SizeMode = PictureBoxSizeMode.Zoom;
      this.pbLogo.TabIndex = 0;
      this.pbLogo.TabStop = false;
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new Point(12, 90);
      this.label8.Name = "label8";
      this.label8.Size = new Size(88, 13);
      this.label8.TabIndex = 1;
      this.label8.Text = "Scheduled Task:";
      // 
      // dgTask
      // 
      this.dgTask.AllowUserToAddRows = false;
      this.dgTask.AllowUserToDeleteRows = false;
      this.dgTask.AllowUserToResizeColumns = false;
      this.dgTask.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      this.dgTask.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
      this.dgTask.Columns.AddRange(new DataGridViewColumn[]
                                     {
                                       this.Progress,
                                       this.Action,
                                       this.Status,
                                       this.Message,
                                       this.Log,
                                       this.TablesCount,
                                       this.Failed
                                     });
      this.dgTask.Location = new Point(12, 106);
      this.dgTask.MultiSelect = false;
      this.dgTask.Name = "dgTask";
      this.dgTask.ReadOnly = true;
      this.dgTask.RightToLeft = RightToLeft.No;
      this.dgTask.RowHeadersVisible = false;
      this.dgTask.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      rowsCellStyle.Padding = new Padding(5);
      this.dgTask.RowsDefaultCellStyle = rowsCellStyle;
      this.dgTask.RowTemplate.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
      this.dgTask.RowTemplate.Resizable = DataGridViewTriState.True;
      this.dgTask.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      this.dgTask.Size = new Size(730, 240);
      this.dgTask.TabIndex = 2;
      this.dgTask.CellContentClick += new DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
      // 
      // btnStop
      // 
      this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnStop.Enabled = false;
      this.btnStop.Location = new Point(465, 374);
      this.btnStop.Name = "btnStop";
      this.btnStop.Size = new Size(75, 23);
      this.btnStop.TabIndex = 3;
      this.btnStop.Text = "Stop";
      this.btnStop.UseVisualStyleBackColor = true;
      this.btnStop.Click += new EventHandler(this.button1_Click);
      // 
      // button2
      // 
      this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.button2.Location = new Point(558, 374);
      this.button2.Name = "button2";
      this.button2.Size = new Size(75, 23);
      this.button2.TabIndex = 4;
      this.button2.Text = "New";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new EventHandler(this.button2_Click);
      // 
      // btnClose
      // 
      this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnClose.Location = new Point(654, 374);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new Size(75, 23);
      this.btnClose.TabIndex = 5;
      this.btnClose.Text = "Hide";
      this.btnClose.UseVisualStyleBackColor = true;
      this.btnClose.VisibleChanged += new EventHandler(this.btnClose_VisibleChanged);
      this.btnClose.Click += new EventHandler(this.button3_Click);
      // 
      // migrationWorker
      // 
      this.migrationWorker.WorkerReportsProgress = true;
      this.migrationWorker.WorkerSupportsCancellation = true;
      // 
      // niTray
      // 
      this.niTray.BalloonTipIcon = ToolTipIcon.Info;
      this.niTray.BalloonTipText = "ballon";
      this.niTray.BalloonTipTitle = "ballon title ";
      this.niTray.ContextMenuStrip = this.cmTray;
      this.niTray.Text = "Data Migration Monitor";
      this.niTray.MouseDoubleClick += new MouseEventHandler(this.niTray_MouseDoubleClick);
      // 
      // cmTray
      // 
      this.cmTray.Items.AddRange(new ToolStripItem[]
                                   {
                                     this.miOpenMonitor,
                                     this.miStop,
                                     this.toolStripSeparator1,
                                     this.miClose
                                   });
      this.cmTray.Name = "cmTray";
      this.cmTray.Size = new Size(173, 76);
      // 
      // miOpenMonitor
      // 
      this.miOpenMonitor.Name = "miOpenMonitor";
      this.miOpenMonitor.Size = new Size(172, 22);
      this.miOpenMonitor.Text = "Open Monitor...";
      this.miOpenMonitor.Click += new EventHandler(this.miOpenMonitore_Click);
      // 
      // miStop
      // 
      this.miStop.Name = "miStop";
      this.miStop.Size = new Size(172, 22);
      this.miStop.Text = "Stop Current Task";
      this.miStop.Click += new EventHandler(this.button1_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new Size(169, 6);
      // 
      // miClose
      // 
      this.miClose.Name = "miClose";
      this.miClose.Size = new Size(172, 22);
      this.miClose.Text = "Close";
      this.miClose.Click += new EventHandler(this.miClose_Click);
      // 
      // Progress
      // 
      this.Progress.FillWeight = 20.30457F;
      this.Progress.HeaderText = "";
      this.Progress.Name = "Progress";
      this.Progress.ReadOnly = true;
      // 
      // Action
      // 
      this.Action.FillWeight = 294.3225F;
      this.Action.HeaderText = "Action ";
      this.Action.Name = "Action";
      this.Action.ReadOnly = true;
      this.Action.SortMode = DataGridViewColumnSortMode.NotSortable;
      // 
      // Status
      // 
      this.Status.FillWeight = 42.68648F;
      this.Status.HeaderText = "Status";
      this.Status.Name = "Status";
      this.Status.ReadOnly = true;
      this.Status.SortMode = DataGridViewColumnSortMode.NotSortable;
      // 
      // Message
      // 
      this.Message.FillWeight = 42.68648F;
      this.Message.HeaderText = "Messages";
      this.Message.Name = "Message";
      this.Message.ReadOnly = true;
      // 
      // Log
      // 
      this.Log.HeaderText = "Log";
      this.Log.Name = "Log";
      this.Log.ReadOnly = true;
      this.Log.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.Log.Visible = false;
      // 
      // TablesCount
      // 
      this.TablesCount.HeaderText = "TablesCount";
      this.TablesCount.Name = "TablesCount";
      this.TablesCount.ReadOnly = true;
      this.TablesCount.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.TablesCount.Visible = false;
      // 
      // Failed
      // 
      this.Failed.HeaderText = "FailedOn";
      this.Failed.Name = "Failed";
      this.Failed.ReadOnly = true;
      this.Failed.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.Failed.Visible = false;
      // 
      // DcMonitor
      // 
      this.AcceptButton = this.btnClose;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(754, 417);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.btnStop);
      this.Controls.Add(this.dgTask);
      this.Controls.Add(this.label8);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DcMonitor";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Data Migration Monitor";
      this.FormClosing += new FormClosingEventHandler(this.DcMonitore_FormClosing);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      ((ISupportInitialize) (this.pbLogo)).EndInit();
      ((ISupportInitialize) (this.dgTask)).EndInit();
      this.cmTray.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
}
}
