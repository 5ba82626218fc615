/*
 * Runs UpdateFieldsProcessor over the content databases the user picks. A first visit lists, all
 * ticked, each database that contains the standard template item and whose settings are selected
 * and of Content type. The button sends action=UpdateFields and the pipe-joined names to
 * Utils.ShowFrame. The action request is served in OnInit, which processes the names in order and
 * then ends the response before normal rendering.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI.WebControls;
using Sitecore.Configuration;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.StringExtensions;
using Sitecore.Text;
using Sitecore.V6DBConversion.Processors;
using Sitecore.V6DBConversion.Web;

namespace Sitecore.V6DBConversion
{
  public partial class UpdateFields : AdminPage
  {
    protected override void OnInit(EventArgs e)
    {
      var action = Request.QueryString["action"];
      if (!action.IsNullOrEmpty())
      {
        switch (action)
        {
          case "UpdateFields":
            this.RunUpdateFields();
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

      foreach (var dbName in Factory.GetDatabaseNames())
      {
        // exclude not supported databases
        if (!Utils.ItemExists(dbName, TemplateIDs.StandardTemplate))
        {
          continue;
        }

        // Both the selection flag and the Content type must hold, so a selected database of
        // another type or a deselected content database is left out.
        var info = SelectDatabases.Settings[dbName];
        if (!info.Selected || info.Type != SelectDatabases.DatabaseType.Content)
        {
          continue;
        }
        var defaultSelected = new ListItem(dbName)
        {
          Selected = true
        };
        cblDatabases.Items.Add(defaultSelected);
      }

      mlvMain.SetActiveView(cblDatabases.Items.Count > 0 ? viewMain : viewNoData);
    }

    protected void Go(object sender, EventArgs e)
    {
      var databases = Utils.GetSelectedValues(cblDatabases);
      if (databases.Length == 0)
      {
        return;
      }
      var args = new NameValueCollection();
      args.Add("action", "UpdateFields");
      args.Add("db", String.Join("|", databases));
      Utils.ShowFrame(pnlResponse, args);
    }

    protected void RunUpdateFields()
    {
      var databases = Request.QueryString["db"].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
      // Results are discarded, so a failed database does not stop the ones after it.
      Array.ForEach(databases, database => this.Process(database));
    }

    public ProcessingResult Process(string contentDatabaseName)
    {
      var database = Factory.GetDatabase(contentDatabaseName);
      Utils.Out("<b>Database '{0}'</b>".FormatWith(HttpUtility.HtmlEncode(contentDatabaseName)));
      var processor = new UpdateFieldsProcessor(new DefaultOutput());
      var result = processor.Process(database);
      // Done is written only on Successed; other results leave just the database heading.
      if (result == ProcessingResult.Successed)
      {
        Utils.Out("Done.");
      }

      return result;
    }
  }
}
