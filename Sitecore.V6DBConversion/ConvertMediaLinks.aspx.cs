/*
 * An admin page for choosing content databases and running a media link conversion on each one. On
 * the first request, Page_Load fills a checkbox list with database names. Process_Click passes the
 * selected names to Utils.ShowFrame in a query that carries action=ConvertLinks. When a request
 * arrives with an action, OnInit runs the conversion and ends the response before the normal page
 * lifecycle.
 */
namespace Sitecore.V6DBConversion
{
  using System.Collections.Specialized;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using Data;
  using Processors;
  using StringExtensions;
  using Configuration;
  using Web;

  public class ConvertMediaLinks : AdminPage
  {
    #region Controls

    protected HtmlForm mainForm;
    protected MultiView mlvMain;
    protected View viewNoData, viewMain;
    protected CheckBoxList cblDatabases;
    protected Panel pnlResponse;

    # endregion Controls

    protected override void OnInit(System.EventArgs e)
    {
      string actionType = Request.QueryString["action"];

      if(!actionType.IsNullOrEmpty())
      {
        switch (actionType)
        {
          case "ConvertLinks": RunConversion(); break;
          default: Utils.Out("Unknown action type", "color:red"); break;
        }
        // Ending here sends only the conversion output, without rendering the page form.
        Response.End();
      }
      base.OnInit(e);
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
      if(!IsPostBack)
      {
        string[] dbNames = SelectDatabases.GetByType(SelectDatabases.DatabaseType.Content, TemplateIDs.StandardTemplate);
        Utils.AddRange(cblDatabases.Items, dbNames, true);

        // If no database qualifies, the page shows the empty view instead of the form.
        mlvMain.SetActiveView(cblDatabases.Items.Count > 0 ? viewMain : viewNoData);
      }
    }

    protected void Process_Click(object sender, System.EventArgs e)
    {
      string[] dbNames = Utils.GetSelectedValues(cblDatabases);
      // With nothing selected, no frame is shown and nothing runs.
      if (dbNames.Length == 0)
        return;

      NameValueCollection query = new NameValueCollection();
      query.Add("action", "ConvertLinks");
      // Selected names become one value, for example "master|web", which RunConversion splits back
      // apart.
      query.Add("db", string.Join("|", dbNames));
      Utils.ShowFrame(pnlResponse, query);
    }

    private void RunConversion()
    {
      // Empty entries are dropped, so a stray '|' does not produce a blank database name.
      string[] resultsDBNames = Request.QueryString["db"].Split(new [] {'|'}, System.StringSplitOptions.RemoveEmptyEntries);
      foreach (string s in resultsDBNames)
        Process(s);
    }

    public ProcessingResult Process(string databaseName)
    {
      Database db = Factory.GetDatabase(databaseName, true);
      MainUtil.Out("<b>Processing database '{0}'</b>".FormatWith(db.Name));

      DefaultOutput outputWriter = new DefaultOutput();
      MediaLinksConversionProcessor mediaProcessor = new MediaLinksConversionProcessor(outputWriter);
      // The timer is disposed when the block exits, including on the return.
      using (new KeepAliveTimer(outputWriter))
      {
        ProcessingResult result = mediaProcessor.Process(db);
        // "Done." is written only on success, but the blank line always follows, separating one
        // database's output from the next.
        if (result == ProcessingResult.Successed) Utils.Out("Done.");
        Utils.Out(string.Empty);
        return result;
      }
    }
  }
}
