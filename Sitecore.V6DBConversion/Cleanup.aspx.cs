/*
 * Offers two maintenance actions over databases the user ticks in two checkbox lists: cleaning up
 * masters and cleaning up security. A first visit fills both lists. A button click turns the
 * selection into an action value plus a pipe-joined db value and hands them to Utils.ShowFrame
 * with the response panel. A request that carries an action is served entirely in OnInit: each
 * named database goes through a new CleanupProcessor, progress is written with Utils.Out, and the
 * response is ended before the page itself renders.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Security.Accounts;
using Sitecore.StringExtensions;
using Sitecore.Text;
using Sitecore.V6DBConversion.Providers;
using Sitecore.V6DBConversion.Web;

namespace Sitecore.V6DBConversion
{
  using Sitecore.V6DBConversion.Processors;

  public partial class Cleanup : AdminPage
  {
    public delegate string UpdateFieldValueDelegate(string value);

    protected override void OnInit(EventArgs e)
    {
      var action = Request.QueryString["action"];
      // Requests without an action fall through to normal page processing. With one, Response.End
      // stops the request, so base.OnInit and Page_Load never run, and an unknown action still
      // ends after the red message.
      if (!action.IsNullOrEmpty())
      {
        switch (action)
        {
          case "CleanupMasters":
            this.CleanupMasters();
            break;
          case "CleanupSecurity":
            this.CleanupSecurity();
            break;
          default:
            Utils.Out("Unknown action type", "color:red");
            break;
        }

        Response.End();
      }

      base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      if (IsPostBack)
      {
        return;
      }

      var dbNames = new List<string>();
      dbNames.AddRange(SelectDatabases.GetByType(SelectDatabases.DatabaseType.Content, TemplateIDs.StandardTemplate));
      // allow to select archives, but not video\images 
      // and other databases that inherit master structure
      foreach (var db in Factory.GetDatabases())
      {
        // A database is added only when it carries a non-empty
        // UpgradePackageBase.DatabasePropertyName value and is not already among the content
        // databases, so no name appears twice.
        if (db.Properties[UpgradePackageBase.DatabasePropertyName].IsNullOrEmpty())
        {
          continue;
        }
        if (dbNames.Contains(db.Name))
        {
          continue;
        }

        dbNames.Add(db.Name);
      }


      var selectDatabase = dbNames.Count > 0;
      if (selectDatabase)
      {
        Utils.AddRange(cblDatabases1.Items, dbNames.ToArray(), true);
        Utils.AddRange(cblDatabases2.Items, dbNames.ToArray(), true);
      }

      mlvMain.SetActiveView(selectDatabase ? viewMain : viewNoData);
    }

    protected void btnMaster_Click(object sender, EventArgs e)
    {
      var databases = Utils.GetSelectedValues(cblDatabases1);
      // With nothing ticked the click does nothing; ticking master and web sends db=master|web.
      if (databases.Length == 0)
      {
        return;
      }

      var args = new NameValueCollection();
      args.Add("action", "CleanupMasters");
      args.Add("db", String.Join("|", databases));
      Utils.ShowFrame(pnlResponse, args);
    }

    protected void CleanSecurity_Click(object sender, EventArgs e)
    {
      var databases = Utils.GetSelectedValues(cblDatabases2);
      if (databases.Length == 0)
      {
        return;
      }

      var args = new NameValueCollection();
      args.Add("action", "CleanupSecurity");
      args.Add("db", String.Join("|", databases));
      Utils.ShowFrame(pnlResponse, args);
    }

    private void CleanupMasters()
    {
      Utils.Out("<h2>Cleaning up masters</h2>");
      // Empty segments are dropped, so a value of a||b still yields the two names a and b.
      var databases = Request.QueryString["db"].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

      foreach (var dbName in databases)
      {
        Utils.Out("Processing database '{0}'".FormatWith(HttpUtility.HtmlEncode(dbName)));
        var database = Factory.GetDatabase(dbName);
        var processor = new CleanupProcessor(new DefaultOutput());
        var processed = processor.CleanupMasters(database);
        // A result other than Successed only skips the Done line; the loop goes on with the next
        // database.
        if (processed != ProcessingResult.Successed)
        {
          continue;
        }

        Utils.Out(String.Empty);
        Utils.Out("Done.");
      }
    }

    /// <summary>
    /// Mirrors CleanupMasters step for step, calling CleanupSecurity on the processor instead.
    /// </summary>
    private void CleanupSecurity()
    {
      Utils.Out("<h2>Cleaning up security</h2>");
      var databases = Request.QueryString["db"].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

      foreach (var dbName in databases)
      {
        Utils.Out("Processing database '{0}'".FormatWith(HttpUtility.HtmlEncode(dbName)));
        var processor = new CleanupProcessor(new DefaultOutput());
        var database = Factory.GetDatabase(dbName);
        var processed = processor.CleanupSecurity(database);
        if (processed != ProcessingResult.Successed)
        {
          continue;
        }

        Utils.Out(String.Empty);
        Utils.Out("Done.");
      }
    }
  }
}
