/*
 * Installs the update package into the selected databases and then runs the post actions, using
 * two requests. The button click disables itself and calls Utils.ShowFrame with
 * action=InstallPackage and a pipe-joined database list. That second request is handled entirely
 * in OnInit, which runs the action and ends the response before the normal page events.
 * InstallUpgradePackage runs UpgradePackageProcessor first, links any history and log files it
 * produced, and runs PostActionsProcessor only when the install did not fail and a history path
 * exists.
 */
namespace Sitecore.V6DBConversion
{
  using System;
  using System.Collections.Specialized;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using Caching;
  using Data;
  using Links;
  using Processors;
  using Sitecore.IO;
  using Sitecore.StringExtensions;
  using Sitecore.UpgradeFramework.Diff.Installer;
  using Sitecore.UpgradeFramework.Diff.Utils;
  using Sitecore.V6DBConversion.Helpers;
  using Sitecore.V6DBConversion.Web;

  public class InstallUpdatePackage : AdminPage
  {
    private static readonly IOutput defaultOutput = new DefaultOutput();

    protected HtmlForm form;
    protected CheckBoxList cblDatabases;

    protected Button btnInstallPackage;
    protected Button btnExecutePostAction;

    protected Panel pnlResponse;

    protected override void OnInit(EventArgs e)
    {
      var action = Request.QueryString["action"];

      if (!action.IsNullOrEmpty())
      {
        switch (action)
        {
          case "InstallPackage":
            this.InstallPackage();
            break;
          default:
            Utils.Out("Unknown action type", "color:red");
            break;
        }

        // Response.End stops the request here, so for any action, known or unknown, Page_Load and
        // the click handlers never run.
        Response.End();
      }

      base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      if (!this.IsPostBack)
      {
        // Installing is blocked when no "master" database is configured or when master is not
        // selected in SelectDatabases.Settings. In that case the list stays empty.
        if (Sitecore.Configuration.Factory.GetDatabase("master") == null || !SelectDatabases.Settings["master"].Selected)
        {
          this.btnInstallPackage.Enabled = false;
          return;
        }

        // automatically select master database for update package install
        this.cblDatabases.Items.Add(new ListItem("master") { Selected = true });
      }
    }

    protected void btnInstallPackage_Click(object sender, EventArgs e)
    {
      string[] databases = Utils.GetSelectedValues(this.cblDatabases);

      if (databases.Length <= 0)
      {
        return;
      }

      this.btnInstallPackage.Enabled = false;

      // The database names are joined with "|" and split back apart by GetSelectedDatabases. For
      // example, master and web become "master|web".
      var parameters = new NameValueCollection { { "action", "InstallPackage" }, { "databases", string.Join("|", databases) } };
      Utils.ShowFrame(this.pnlResponse, parameters);
    }

    private void InstallPackage()
    {
      var databases = Request.QueryString["databases"];
      try
      {
        foreach (var dbName in GetSelectedDatabases(databases))
        {
          Utils.Out("<h2>Installing update package to '{0}' database</h2>".FormatWith(System.Web.HttpUtility.HtmlEncode(dbName)));

          InstallUpgradePackage(dbName, true);
        }
      }
      finally
      {
        // The finally block runs even when an install throws, so the button is re-enabled.
        EnableControl(this.btnInstallPackage.ID);
      }
    }

    private static void EnableControl(string controlID)
    {
      // The script targets parent.document, so it reaches the page that hosts the frame where this
      // output is rendered.
      string script = "<script language='javascript'>parent.document.getElementById('{0}').disabled = false; </script>";

      MainUtil.Out(script.FormatWith(controlID), false);
    }

    /// <summary>
    /// A null or empty value gives an empty array. Empty entries are dropped, so "master||web"
    /// yields two names.
    /// </summary>
    private static string[] GetSelectedDatabases(string databases)
    {
      if (!string.IsNullOrEmpty(databases))
      {
        return databases.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
      }

      return new string[0];
    }

    public static ProcessingResult InstallUpgradePackage(string dbName, bool master)
    {
      var packageProcessor = new UpgradePackageProcessor(defaultOutput, dbName);
      var install = packageProcessor.Process();

      if (!packageProcessor.HistoryFilePath.IsNullOrEmpty() && System.IO.File.Exists(FileUtil.MapPath(packageProcessor.HistoryFilePath)))
      {
        Utils.Out(string.Empty);
        Utils.Out("See the <a href='{0}' target='__blank'>history file</a>".FormatWith(packageProcessor.HistoryFilePath));
      }

      if (!packageProcessor.LogFilePath.IsNullOrEmpty() && System.IO.File.Exists(FileUtil.MapPath(packageProcessor.LogFilePath)))
      {
        Utils.Out(string.Empty);
        Utils.Out("See the <a href='{0}' target='__blank'>log file</a>".FormatWith(packageProcessor.LogFilePath));
      }

      // A failed install, or one that recorded no history file, returns Failed, and the post
      // actions are skipped.
      if (install == ProcessingResult.Failed || packageProcessor.HistoryFilePath.IsNullOrEmpty())
      {
        return ProcessingResult.Failed;
      }

      var historyFolderPath = FileUtil.GetParentPath(packageProcessor.HistoryFilePath);
      // The post-action history file sits beside the install history. A history file at
      // folder/History.log gives folder/PostActionsHistory.log.
      var postActionHistoryFilePath = System.IO.Path.Combine(historyFolderPath, "PostActionsHistory.log");

      var postActionProcess = new PostActionsProcessor(defaultOutput, dbName, postActionHistoryFilePath);
      postActionProcess.Process();

      if (!postActionHistoryFilePath.IsNullOrEmpty() && System.IO.File.Exists(FileUtil.MapPath(postActionHistoryFilePath)))
      {
        Utils.Out(string.Empty);
        Utils.Out("See the <a href='{0}' target='__blank'>post actions history file</a>".FormatWith(postActionHistoryFilePath));
      }

      // The install result is returned unchanged, and the outcome of the post actions is not
      // consulted.
      return install;
    }
  }
}
