/*
 * Drives the migration monitor window and the wizard through the Ui helper, which runs every body
 * on one UI thread. The tests start SQLite-to-SQLite migrations from the wizard and follow the
 * task grid's Status cells and the summary labels until the work ends. Private members are reached
 * by reflection to test the tray text and the "View log" link. The SQLite source and MySQL target
 * panels are checked through their Test results.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Tests;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.Dialog;
using Xunit;

namespace Sitecore.DALSALIA.UI.Tests
{
  public class MonitorTests
  {
    private static string Status(DcMonitor monitor, int row)
    {
      // The grid has one row per task, in the order the wizard results were handed to the monitor.
      return (string) monitor.dgTask.Rows[row].Cells["Status"].Value;
    }

    [Fact]
    public void WizardStartRunsMigrationToCompletedAndLogShowsIt()
    {
      // With 300 items, the progress label passes 50% and the log reports that record count.
      var source = Ui.Source(300);
      var target = MigrateRun.TempFile("target.db");
      Ui.Run(() =>
      {
        var wizard = Ui.Wizard(source, target);
        Assert.Equal(DialogResult.OK, wizard.DialogResult);

        var monitor = new DcMonitor();
        monitor.Show();
        var progress = new ConcurrentQueue<string>();
        var lbProgress = Ui.Find<Label>(monitor, "lbProgress");
        // The label is set many times during the run, so each text is recorded as it is set and
        // searched for the 50% step afterwards.
        lbProgress.TextChanged += delegate { progress.Enqueue(lbProgress.Text); };
        // This adds a task, and with no other task running it starts at once.
        monitor.ProcessWizardResult(wizard);
        Assert.Equal("Executing", Status(monitor, 0));

        // Until pumps messages, so the monitor can update its grid while the test waits.
        Ui.Until(() => Status(monitor, 0) == "Completed");
        Assert.Contains("Processed 50%", progress);
        Assert.Equal("Completed", lbProgress.Text);
        Assert.Equal("Completed: 1", Ui.Find<Label>(monitor, "lbSuccess").Text);
        Assert.Equal(MigrateRun.DumpSqlite(source, "Items"), MigrateRun.DumpSqlite(target, "Items"));

        // "View log..." (column 3) opens the log dialog on the task's log.
        string log = null;
        // The log dialog is modal, so the timer answers from inside its loop. It copies the log
        // text and closes the form, which lets Invoke below return.
        Ui.OnDialog(f => f is LogViewDialog, f => { log = Ui.Find<RichTextBox>(f, "rtbLog").Text; f.Close(); });
        // The handler is private. Column 3 of row 0 is the first task's "View log" cell.
        typeof (DcMonitor).GetMethod("dataGridView1_CellContentClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
          .Invoke(monitor, new object[] { monitor.dgTask, new DataGridViewCellEventArgs(3, 0) });
        Assert.Contains("Copying table: Items, records count: 300", log);
        Assert.Contains("Task ended.", log);

        // The button reads "Close" only once the monitor has finished, and only then does Close
        // dispose the window instead of hiding it.
        Ui.Until(() => Ui.Find<Button>(monitor, "btnClose").Text == "Close");
        monitor.Close();
        Assert.True(monitor.IsDisposed);
      });
    }

    /// <summary>The tray takes at most 63 characters; the log's last line is replaced while the log is still empty.</summary>
    [Fact]
    public void TrayTextOf64CharactersIsCutAndAnEmptyLogTakesALastLine()
    {
      Ui.Run(() =>
      {
        var monitor = new DcMonitor();
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var tray = (NotifyIcon) typeof (DcMonitor).GetField("niTray", flags).GetValue(monitor);
        var build = typeof (DcMonitor).GetMethod("BuildTrayStatistic", flags);
        // The second argument's length is 65 minus the length of the text produced for "x". This
        // ties the test to whatever BuildTrayStatistic adds around its argument.
        build.Invoke(monitor, new object[] { "x" });
        build.Invoke(monitor, new object[] { new string('x', 65 - tray.Text.Length) });
        // The 64-character text comes back cut to 62 characters.
        Assert.Equal(62, tray.Text.Length);
        monitor.Dispose();

        var rtb = new RichTextBox();
        Sitecore.DALSALIA.UI.DC.Utils.RichTextBoxUtil.ChangeLastLine(rtb, "Copying records: 1");
        Assert.Equal("Copying records: 1", rtb.Text);
      });
    }

    [Fact]
    public void QueuedMigrationWaitsAndStopEndsAllTasks()
    {
      // With 5000 items, the first migration runs long enough for the second to be seen waiting
      // and for Stop to interrupt it.
      var source = Ui.Source(5000);
      Ui.Run(() =>
      {
        var monitor = new DcMonitor();
        monitor.Show();
        monitor.ProcessWizardResult(Ui.Wizard(source, MigrateRun.TempFile("first.db")));
        monitor.ProcessWizardResult(Ui.Wizard(source, MigrateRun.TempFile("second.db")));
        Assert.Equal("Executing", Status(monitor, 0));
        // The second task is queued behind the first rather than run beside it.
        Assert.Equal("Waiting", Status(monitor, 1));

        // Closing while busy only hides the window.
        monitor.Close();
        Assert.False(monitor.Visible);
        Assert.False(monitor.IsDisposed);
        monitor.Show();

        string question = null;
        // The timer answers the confirmation box with Yes. If the box never appears, question
        // stays null and the check after the click fails.
        Ui.OnDialog(f => f.Text == "Confirmation", f => { question = f.Text; f.DialogResult = DialogResult.Yes; });
        Ui.Find<Button>(monitor, "btnStop").PerformClick();
        Assert.Equal("Confirmation", question);

        Ui.Until(() => Ui.Find<Button>(monitor, "btnClose").Text == "Close");
        // Stop fails both the running task and the queued one, leaving no task waiting.
        Assert.Equal("Failed", Status(monitor, 0));
        Assert.Equal("Failed", Status(monitor, 1));
        Assert.Equal("Error: 2", Ui.Find<Label>(monitor, "lbFail").Text);
        Assert.Equal("Waiting: 0", Ui.Find<Label>(monitor, "lbWait").Text);
        // With nothing left running, Close disposes the window this time.
        monitor.Close();
        Assert.True(monitor.IsDisposed);
      });
    }

    [Fact]
    public void StartWithEmptyTargetFileIsRefused()
    {
      var source = Ui.Source(1);
      Ui.Run(() =>
      {
        string caption = null;
        // The wizard is excluded by type, so only the other form with this caption, the refusal
        // message, is closed.
        Ui.OnDialog(f => f != null && f.Text == "Setting Wizard" && !(f is DCWizard), f => { caption = f.Text; f.Close(); });
        var wizard = Ui.Wizard(source, string.Empty);
        Assert.Equal("Setting Wizard", caption);
        Assert.NotEqual(DialogResult.OK, wizard.DialogResult);
        // A refused start leaves TargetArgs unset.
        Assert.Null(wizard.TargetArgs);
        wizard.Close();
      });
    }

    /// <summary>The SQLite source test: a missing file fails with its path, an existing one passes even when empty.</summary>
    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void SqliteSourceTestNeedsAnExistingFile(bool exists, bool ok)
    {
      var file = MigrateRun.TempFile("empty.db");
      if (exists)
      {
        // The file has zero bytes, so the test passes for any existing file, even one that holds
        // no database.
        File.WriteAllBytes(file, new byte[0]);
      }
      Ui.Run(() =>
      {
        var panel = new SQLiteSourceUserControl();
        Ui.Find<TextBox>(panel, "tbSourceFile").Text = file;
        var result = panel.Test();
        Assert.Equal(ok, result.IsOk);
        // Testing a missing file must not create it.
        Assert.Equal(exists, File.Exists(file));
        if (!ok)
        {
          Assert.Contains(file, result.Message);
        }
      });
    }

    /// <summary>The MySQL target keeps the saved port, names the database for the library, and tests the server.</summary>
    [Theory]
    [InlineData("backend", true)]
    [InlineData("wrong", false)]
    public void MySqlTargetHandsConnectionToLibrary(string password, bool ok)
    {
      var host = Environment.GetEnvironmentVariable("MYSQL_HOST") ?? "127.0.0.1";
      var port = Environment.GetEnvironmentVariable("MYSQL_PORT") ?? "3307";
      Ui.Run(() =>
      {
        var panel = new MySqlTargetUserControl();
        // The true flag has to come back as DeleteIfExist. The Database value i7_target has to
        // stay in the connection string the panel returns.
        panel.SetArgs(new ProviderArgs("Server=" + host + ";Port=" + port + ";User ID=backend;Password=" + password + ";Database=i7_target", DataSource.MYSQL, true));
        var args = panel.ProviderArgs;
        var cs = new MySqlConnectionStringBuilder(args.ConnectionString);
        Assert.Equal(DataSource.MYSQL, args.Provider);
        Assert.Equal(uint.Parse(port), cs.Port);
        Assert.Equal("i7_target", cs.Database);
        Assert.True(args.DeleteIfExist);
        // Only the right password lets the panel's Test connect to the server, so the wrong one
        // has to report a failure.
        Assert.Equal(ok, panel.Test().IsOk);
      });
    }
  }
}
