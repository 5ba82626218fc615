using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sitecore.DALSALIA.UI.Tests
{
  /// <summary>Runs window code on its own UI thread (needs an X display) and answers its modal dialogs.</summary>
  public static class Ui
  {
    private static readonly BlockingCollection<Action> bodies = new BlockingCollection<Action>();

    /// <summary>Every body runs on the same thread: Mono's windows don't outlive the thread that made them.</summary>
    static Ui()
    {
      var thread = new Thread(() =>
      {
        foreach (var body in bodies.GetConsumingEnumerable())
        {
          body();
        }
      });
      thread.IsBackground = true;
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
    }

    public static void Run(Action body)
    {
      Exception error = null;
      var done = new ManualResetEventSlim();
      bodies.Add(() =>
      {
        try { body(); }
        catch (Exception e) { error = e; }
        done.Set();
      });
      done.Wait();
      if (error != null)
      {
        ExceptionDispatchInfo.Capture(error).Throw();
      }
    }

    /// <summary>Pumps the message loop until the condition holds.</summary>
    public static void Until(Func<bool> done, int seconds = 120)
    {
      var end = DateTime.Now.AddSeconds(seconds);
      while (!done())
      {
        Assert.True(DateTime.Now < end, "timed out");
        Application.DoEvents();
        Thread.Sleep(20);
      }
    }

    /// <summary>The next open form that matches is handed to answer, from a timer that ticks inside modal loops.</summary>
    public static void OnDialog(Func<Form, bool> match, Action<Form> answer)
    {
      var timer = new System.Windows.Forms.Timer { Interval = 100 };
      timer.Tick += delegate
      {
        var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
        if (form != null)
        {
          timer.Stop();
          answer(form);
        }
      };
      timer.Start();
    }

    public static T Find<T>(Control parent, string name) where T : Control
    {
      return (T) parent.Controls.Find(name, true).Single();
    }

    /// <summary>The wizard shown, with SQLite chosen on both sides, the two files typed in, and Start clicked.</summary>
    public static DCWizard Wizard(string source, string target)
    {
      var wizard = new DCWizard();
      wizard.Show();
      Find<ComboBox>(wizard, "cbSourceProvider").SelectedItem = Sitecore.DALSALIA.Data.DataSource.SQLITE;
      Find<ComboBox>(wizard, "cbTargetProvider").SelectedItem = Sitecore.DALSALIA.Data.DataSource.SQLITE;
      Application.DoEvents();
      Find<TextBox>(wizard, "tbSourceFile").Text = source;
      Find<TextBox>(wizard, "tbTargetFile").Text = target;
      Find<Button>(wizard, "btnStart").PerformClick();
      return wizard;
    }

    /// <summary>A SQLite CMS database with the given number of items.</summary>
    public static string Source(int items)
    {
      var file = MigrateRun.CreateSqlite(DatabaseType.CMS);
      MigrateRun.Execute(file, "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < @p0) "
        + "INSERT INTO Items SELECT randomblob(16), 'item' || i, randomblob(16), randomblob(16), randomblob(16), '2020-01-02 03:04:05', '2020-01-02 03:04:05' FROM n", items);
      return file;
    }
  }
}
