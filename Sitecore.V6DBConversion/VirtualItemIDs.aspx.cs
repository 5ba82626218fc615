/*
 * Lists content databases on an admin page and runs the proxy processor over the ones chosen. On a
 * normal load, Page_Load fills a pre-checked list of eligible databases. Go packs the checked
 * names, along with action UpdateProxies, into arguments for Utils.ShowFrame. Any request carrying
 * an action query value is handled entirely in OnInit, which writes streamed output and ends the
 * response.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Processors;
using Sitecore.V6DBConversion.Web;

namespace Sitecore.V6DBConversion
{
  public class ConvertVirtualItemIDs : AdminPage
  {
    protected HtmlForm mainForm;
    protected MultiView mlvMain;
    protected View viewMain;
    protected CheckBoxList cblDatabases;
    protected Button btnProcess;
    protected View viewNoData;
    protected Panel pnlResponse;

    protected override void OnInit(EventArgs e)
    {
      var action = Request.QueryString["action"];
      if (!action.IsNullOrEmpty())
      {
        switch (action)
        {
          case "UpdateProxies":
            Process();
            break;
          default:
            Utils.Out("Unknown action type", "color:red");
            break;
        }

        // Ending here cuts off the rest of the page lifecycle, so only the output written by
        // Utils.Out reaches the client.
        Response.End();
      }

      base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      if(!IsPostBack)
      {
        foreach (var name in Factory.GetDatabaseNames())
        {
          // A database is listed only if it holds the standard template item and
          // SelectDatabases.Settings marks it selected and of content type.
          if (!Utils.ItemExists(name, TemplateIDs.StandardTemplate))
            continue;
          var ds = SelectDatabases.Settings[name];
          if (!ds.Selected || ds.Type != SelectDatabases.DatabaseType.Content)
            continue;
          var li = new ListItem(name) { Selected = true };
          cblDatabases.Items.Add(li);
        }
        // With no listable database, the no-data view is shown instead of the form.
        mlvMain.SetActiveView(cblDatabases.Items.Count > 0 ? viewMain : viewNoData);
      }
    }

    protected void Go(object sender, EventArgs e)
    {
      var dbs = Utils.GetSelectedValues(cblDatabases);
      if (dbs.Length == 0)
        return;

      var args = new NameValueCollection();
      args.Add("action", "UpdateProxies");
      // Selecting master and web, for example, yields db=master|web, which Process() splits back
      // on '|', dropping empty entries.
      args.Add("db", String.Join("|", dbs));

      Utils.ShowFrame(pnlResponse, args);
    }
    
    private void Process()
    {
      var dbs = Request.QueryString["db"].Split(new[]{'|'}, StringSplitOptions.RemoveEmptyEntries);
      Array.ForEach(dbs, database => Process(database));
    }
    
    public ProcessingResult Process(string contentDatabaseName)
    {
      var db = Factory.GetDatabase(contentDatabaseName, true);
      Utils.Out(string.Format("<b>Database '{0}'</b>", contentDatabaseName));

      var processor = new ProxyProcessor(new DefaultOutput());
      var result = processor.Process(db);
      if (result == ProcessingResult.Successed)
        Utils.Out("Done.");

      return result;
    }

  }
}
