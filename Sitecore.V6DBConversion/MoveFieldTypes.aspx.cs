/*
 * Runs the field-type move on content databases the user selects and reports the outcome as HTML.
 * Unlike the other admin pages, the action request is handled in Page_Load on a non-postback
 * visit. Each pipe-separated name is resolved and passed to Process, which runs a
 * FieldTypesProcessor and, unless it failed, hands its messages, errors, copied type names and
 * count to ShowResults. ShowResults writes, in this order, an errors table, a messages table, a
 * bulleted list of copied types and a summary table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Processors;
using Sitecore.V6DBConversion.Web;
using System.Web.UI.HtmlControls;

namespace Sitecore.V6DBConversion
{
  public partial class MoveFieldTypes : AdminPage
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      if (IsPostBack)
      {
        return;
      }

      // For the MoveFieldTypes action the response view is made active and Page_Load returns
      // without ending the response, so the page still renders after the output. Any other action
      // value writes the red message and ends the response.
      if (Request.QueryString["action"] != null)
      {
         mlvMain.SetActiveView(viewResponse);
         var action = Request.QueryString["action"];
         if (action == "MoveFieldTypes")
        {
          this.DoMoveFieldTypes();
          return;
        }

        Utils.Out("Unknown action type", "color:red");
        Response.End();
        return;
      }

      var dbNames = SelectDatabases.GetByType(SelectDatabases.DatabaseType.Content);
      var supported = dbNames.Length > 0;

      mlvMain.SetActiveView(supported ? viewMain : viewMainNoData);
      if (supported)
      {
        Utils.AddRange(cblDatabases.Items, dbNames, true);
      }
    }

    protected void btnProcess_Click(object sender, EventArgs e)
    {
      var databases = Utils.GetSelectedValues(cblDatabases);
      if (databases.Length == 0)
      {
        return;
      }

      var args = new NameValueCollection();
      args.Add("action", "MoveFieldTypes");
      args.Add("db", String.Join("|", databases));
      Utils.ShowFrame(pnlResponse, args);
    }

    protected void DoMoveFieldTypes()
    {
      var databases = Request.QueryString["db"].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
      // Each database is processed in turn and its result is discarded, so a Failed result does
      // not stop the rest.
      Array.ForEach(databases, dbName => this.Process(Factory.GetDatabase(dbName, false)));
    }

    public ProcessingResult Process(Database database)
    {
      Utils.Out("<h2>Processing database '{0}'</h2>".FormatWith(database.Name));
      var convertor = new FieldTypesProcessor(new DefaultOutput());
      var result = convertor.Process(database);
      // Reports are shown for every result except Failed, and the result is returned unchanged to
      // the caller.
      if (result != ProcessingResult.Failed)
      {
        ShowResults(convertor.Messages, convertor.Errors, convertor.CopiedFieldTypes, convertor.FieldTypesCount);
      }
      return result;
    }

    private void ShowResults(List<Pair<string, string>> messages, List<Pair<string, string>> errors, List<string> copiedFieldTypes, int fieldTypesCount)
    {
      // With nothing to report at all, not even a field type count, no output is written.
      if (messages.Count == 0 && errors.Count == 0 && copiedFieldTypes.Count == 0 && fieldTypesCount == 0)
      {
        return;
      }
      

      // Shared two-column row layout for the error and message tables. Both cells are HTML-encoded
      // before insertion, so a pair (Text, <b>) renders literally.
      string template = "<tr><td style='vertical-align:top;'>{0}</td><td>{1}</td></tr>";
      if (errors.Count > 0)
      {
        #region template

        string errorSection = @"     <label style='color:red'>Error(s)</label>
                  <table border='1'>
                  <thead>
                  <tr>
                      <td>
                          Field type
                      </td>
                      <td>
                          Message
                      </td>
                  </tr>
                  {0}
                  </thead>
                  </table>";
        
        StringBuilder errorRows = new StringBuilder();

        foreach (Pair<string, string> error in errors)
        {
          errorRows.Append(template.FormatWith(Globals.Server.HtmlEncode(error.Part1),
            Globals.Server.HtmlEncode(error.Part2)));
        }

        #endregion
        
        // The StringBuilder is formatted into the {0} slot through its string form.
        Utils.Out(errorSection.FormatWith(errorRows));
      }
      if (messages.Count > 0)
      {
        #region template

        string messagesSection = @"     <b>Applying changes to existing field type definitions</b>
                  <table border='1'>
                  <thead>
                  <tr>
                      <td>
                          Field type
                      </td>
                      <td>
                          Message
                      </td>
                  </tr>
                  {0}
                  </thead>
                  </table>";

        StringBuilder messageRows = new StringBuilder();

        foreach (Pair<string, string> message in messages)
        {
          messageRows.Append(template.FormatWith(Globals.Server.HtmlEncode(message.Part1),
            Globals.Server.HtmlEncode(message.Part2)));
        }

        #endregion

        Utils.Out(messagesSection.FormatWith(messageRows));
      }
      
      if (copiedFieldTypes.Count > 0)
      {
        #region template
        string copiedFieldTypesSection = @" <div>
                                   The following field types have been copied to the 'User Defined' folder in the 'core' database:
                                   {0}
                                </div>";

        #endregion
        // The copied names are rendered through a BulletedList so they come out as an HTML list
        // inside the section text.
        BulletedList list = new BulletedList();
        Utils.AddRange(list.Items, copiedFieldTypes.ToArray());
        Utils.Out(copiedFieldTypesSection.FormatWith(RenderControl(list)));
      }

      #region results_template
      string results = @"
              Summary
              <table border='1'>
              <tr>
                  <td>Field types count</td>
                  <td>{0}</td>
              </tr>              
              <tr>
                  <td>Field types copied</td>
                  <td>{1}</td>
              </tr>
              <tr>
                  <td>Errors</td>
                  <td>{2}</td>
              </tr>
              <tr>
                  <td>Messages</td>
                  <td>{3}</td>
              </tr>
              </table>";
      #endregion
      // Once any of the four inputs is non-empty the summary is always written. For 5 field types,
      // 2 copied, no errors and 1 message its rows read 5, 2, 0 and 1.
      Utils.Out(results.FormatWith(fieldTypesCount, copiedFieldTypes.Count, errors.Count, messages.Count));
    }

    /// <summary>
    /// Renders a control outside the page lifecycle into a string. The writers are disposed before
    /// the buffer is read, so any text held by the HtmlTextWriter has been flushed into it.
    /// </summary>
    private static string RenderControl(Control control)
    {
      var sb = new StringBuilder();
      using (var stringWriter = new StringWriter(sb))
      {
        using (var htmlWriter = new HtmlTextWriter(stringWriter))
        {
          control.RenderControl(htmlWriter);
        }
      }
      return sb.ToString();
    }
  }
}
