/*
 * Converts the schema of every database that still needs it. A first visit lists the pending
 * names, or shows a nothing-to-convert view. The convert button passes action=Convert to
 * Utils.ShowFrame and switches to the conversion view. The action request is served in OnInit,
 * which ends the response afterwards, and Convert works out the pending list again itself rather
 * than reading names from the query string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Processors;
using Sitecore.V6DBConversion.Web;

namespace Sitecore.V6DBConversion
{
  public partial class ConvertStructure : AdminPage
  {
    protected override void OnInit(EventArgs e)
    {
      var action = Request.QueryString["action"];
      if (!action.IsNullOrEmpty())
      {
        switch (action)
        {
          case "Convert":
            Convert();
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

      var notConverted = GetNotConverted();
      var needConversion = notConverted.Length > 0;
      mlvMain.SetActiveView(needConversion ? viewConvert : viewNothingToConvert);
      if (needConversion)
      {
        Utils.AddRange(lstDatabases.Items, notConverted);
      }
    }

    protected void btnConvert_Click(object sender, EventArgs e)
    {
      var args = new NameValueCollection();
      args.Add("action", "Convert");
      Utils.ShowFrame(pnlResponse, args);
      mlvMain.SetActiveView(viewConversion);
    }

    /// <summary>
    /// Databases are converted in list order, and the first result other than Successed is returned
    /// at once, so later databases are left unconverted and Done is not written.
    /// </summary>
    public ProcessingResult Convert()
    {
      var notConverted = GetNotConverted();
      foreach (var databaseName in notConverted)
      {
        var database = Factory.GetDatabase(databaseName);
        Utils.Out("<h2>Converting database '{0}'</h2>".FormatWith(databaseName));
        var convertor = new DatabaseConversionProcessor(new DefaultOutput());
        var converted = convertor.Process(database);
        if (converted != ProcessingResult.Successed)
        {
          return converted;
        }

        Utils.Out(String.Empty);
      }

      Utils.Out("Done.");
      return ProcessingResult.Successed;
    }

    public string[] GetNotConverted()
    {
      var notConverted = new List<string>();

      var convertor = new DatabaseConversionProcessor(new DefaultOutput());
      foreach (var db in Factory.GetDatabases())
      {
        // A database with a Settings entry that is not Selected is excluded; one without any entry
        // is checked. Any status other than Converted, including NotSupported when no provider
        // matches, counts as pending.
        if (SelectDatabases.Settings.ContainsKey(db.Name) && !SelectDatabases.Settings[db.Name].Selected)
        {
          continue;
        }

        if (convertor.GetStatus(db) != DatabaseStatus.Converted)
        {
          notConverted.Add(db.Name);
        }
      }

      return notConverted.ToArray();
    }
  }
}
