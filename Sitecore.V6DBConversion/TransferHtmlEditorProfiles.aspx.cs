/*
 * Copies HTML editor profiles into a chosen content database and later removes them from the
 * non-core databases. A normal load lists the databases in a radio list with master preselected.
 * CopyProfiles passes an action=MoveProfiles query with the one chosen name to Utils.ShowFrame. A
 * request carrying that action is handled in OnInit, which runs HtmlProfilesProcessor and then
 * ends the response. RemoveProfiles works directly in the postback, not through the action
 * request.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI.WebControls;
using Sitecore.V6DBConversion.Processors;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.StringExtensions;
using Sitecore.SecurityModel;
using Sitecore.Data.Proxies;
using Sitecore.Diagnostics;
using Sitecore.Configuration;

namespace Sitecore.V6DBConversion
{
	public partial class TransferHtmlEditorProfiles : V6DBConversion.Web.AdminPage
	{
		public ProcessingResult Process(Database database)
		{
			var processor = new HtmlProfilesProcessor(new DefaultOutput());
			var result = processor.Process(database);

			if (result == ProcessingResult.Successed)
			{
				// Done is printed only on success, but the result is returned either way.
				MainUtil.Out("Done.");
			}

			return result;
		}

		#region Event handlers

		protected override void OnInit(EventArgs e)
		{
			var action = Request.QueryString["action"];
			if (!action.IsNullOrEmpty())
			{
				CheckSecurity();
				switch (action)
				{
					case "MoveProfiles":
						Process(Client.GetDatabaseNotNull(Request.QueryString["db"]));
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
			foreach (var database in databases)
			{
				lstDatabases.Items.Add(new ListItem(database) { Selected = (database == "master") });
			}

			mlvMain.SetActiveView(lstDatabases.Items.Count > 0 ? viewMain : viewNoData);
		}

		protected void CopyProfiles(object sender, EventArgs e)
		{
			var databaseName = lstDatabases.SelectedValue;
			if (databaseName.IsNullOrEmpty())
			{
				return;
			}

			var nameValues = new NameValueCollection();
			nameValues.Add("action", "MoveProfiles");
			nameValues.Add("db", databaseName);

			Utils.ShowFrame(pnlResponse, nameValues);
		}

		protected void RemoveProfiles(object sender, EventArgs e)
		{
			foreach (var database in Factory.GetDatabases())
			{
				// The core database is skipped, so any profiles there are kept.
				if (database.Name == "core")
				{
					continue;
				}

				using (new SecurityDisabler())
				{
					var profilesItem = database.GetItem(HtmlProfilesProcessor.ProfilesBasePath);
					if (profilesItem == null)
					{
						continue;
					}

					using (new OptimizationContext())
					{
						// A failure in one database is logged and shown, and the loop goes on to
						// the next database.
						try
						{
							profilesItem.Recycle();
						}
						catch (Exception ex)
						{
							var message = "Failed to remove html profiles from '{0}' database. ".FormatWith(database.Name);
							Log.Error(message, ex, this);
							MainUtil.Out(message + "See the log file for the details");
						}
					}
				}
			}

			// Both buttons are disabled even if some databases failed.
			btnRemove.Enabled = false;
			btnCopyProfiles.Enabled = false;
		}
		#endregion
	}
}
