/*
 * Lets an administrator pick content databases and run the master conversion on them. A normal
 * page load fills a checkbox list. The Go button packs the chosen names into an
 * action=ConvertMasters query, joined by '|', and hands it to Utils.ShowFrame. A request carrying
 * that action is caught in OnInit, which converts each listed database in turn and then ends the
 * response, so no page markup follows the conversion output.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI.WebControls;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Processors;

namespace Sitecore.V6DBConversion
{
    public partial class ConvertMasters : V6DBConversion.Web.AdminPage
    {
		protected override void OnInit(EventArgs e)
		{
			var action = Request.QueryString["action"];
			// Only requests that carry an action skip normal page rendering, and security is
			// checked again before any work starts.
			if (!action.IsNullOrEmpty())
			{
				CheckSecurity();
				switch (action)
				{
					case "ConvertMasters":
						RunConversion();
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
			var databases = SelectDatabases.GetByType(SelectDatabases.DatabaseType.Content, TemplateIDs.StandardTemplate);
			Utils.AddRange(cblDatabases.Items, databases, true);

			// Falls back to the no-data view when no database qualified for the list.
			mlvMain.SetActiveView(cblDatabases.Items.Count > 0 ? viewMain : viewNoData);
		}

		protected void GoButton_Clicked(object sender, EventArgs e)
		{
			var databases = Utils.GetSelectedValues(cblDatabases);
			if (databases.Length == 0)
			{
				return;
			}

			var nameValues = new NameValueCollection();
			nameValues.Add("action", "ConvertMasters");
			nameValues.Add("db", String.Join("|", databases));

			Utils.ShowFrame(pnlResponse, nameValues);
		}

		private void RunConversion()
		{
			// RemoveEmptyEntries drops blank names, so 'master||web' yields two names, and the
			// databases are converted in the order given.
			var databaseNames = Request.QueryString["db"].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var databaseName in databaseNames)
			{
				var database = Factory.GetDatabase(databaseName, true);
				Convert(database);
			}
		}

		public ProcessingResult Convert(Database database)
		{
			Utils.Out("<h3>Processing database : " + database.Name + "</h3>");
            var processor = new MasterConversionProcessor(new DefaultOutput());
			var result = processor.Process(database);

			Utils.Out("Done.");
			return result;
		}
    }
}
