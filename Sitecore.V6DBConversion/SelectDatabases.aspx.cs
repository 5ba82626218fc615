/*
 * Code-behind for a page where the user picks which configured databases to convert, gives each
 * one a type (content, archive or security) with an archive or domain name, and chooses automatic
 * or manual conversion. The choices are kept in a static dictionary shared by the whole
 * application, filled with defaults on first use, and the mode is kept in session state. On each
 * postback the repeater rows are read back into a dictionary and then rebound. Leaving the page in
 * either direction saves the rows first, and other code can then query the selections through
 * GetByType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI;
using Sitecore.V6DBConversion.Web;
using System.Web.UI.HtmlControls;
using System.Configuration;
using Sitecore.V6DBConversion.Providers;
using Sitecore.Security.Domains;
using Sitecore.Data.Archiving;
using Sitecore.Data.Items;
using Sitecore.Data;
using Sitecore.SecurityModel;

namespace Sitecore.V6DBConversion
{
	public partial class SelectDatabases : AdminPage
	{
		public static readonly ID FolderMasterID = Sitecore.Data.ID.Parse("{30235F43-6242-4107-87AB-5267E34EDF0C}");
		public enum DatabaseType
		{
			Content,
			Archive,
			Security
		}
		public class DatabaseInfo
		{
			public bool Selected;
			public DatabaseType Type;
			public string AdditionalInfo;
		}
		/// <summary>
		/// Row state for the current request: defaults on first load, or the values parsed from the
		/// posted repeater, read by rptDatabases_ItemDataBound.
		/// </summary>
		Dictionary<string, DatabaseInfo> _data;
		/// <summary>
		/// Static, so one selection set is seen by every session until Settings is reassigned.
		/// </summary>
		static Dictionary<string, DatabaseInfo> _settings;
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				rbnAutomaticConversion.Checked = ConversionIsAutomatic;
				rbnManualConversion.Checked = !ConversionIsAutomatic;
				_data = Settings;
				RefreshTable();
			}
		}
		protected void btnNext_Click(object sender, EventArgs e)
		{
			SaveSettings();
			string page = ConversionIsAutomatic ? "AutomaticRun.aspx" : "Main.aspx";
			Response.Redirect(page);
		}
		protected void btnBack_Click(object sender, EventArgs e)
		{
			SaveSettings();
			Server.Transfer("Main.aspx");
		}
		protected void lstType_TextChanged(object sender, EventArgs e)
		{
			RefreshTable();
		}
		protected void cbSelected_CheckedChanged(object sender, EventArgs e)
		{
			RefreshTable();
		}
		/// <summary>
		/// Builds one repeater row from a database name and the matching entry in _data. The type
		/// list is filled in the same order as the DatabaseType values, which is what lets
		/// SelectedIndex be set from the enum's integer value.
		/// </summary>
		protected void rptDatabases_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
				return;
			string itemData = e.Item.DataItem as string;
			Label lblDatabaseName = e.Item.FindControl("lblDatabaseName") as Label;
			Label lblAdditionadData = e.Item.FindControl("lblAdditionadData") as Label;
			CheckBox cbSelected = e.Item.FindControl("cbSelected") as CheckBox;
			DropDownList lstType = e.Item.FindControl("lstType") as DropDownList;
			DropDownList lstData = e.Item.FindControl("lstData") as DropDownList;
			lstType.Items.Add(new ListItem("Content", DatabaseType.Content.ToString()));
			lstType.Items.Add(new ListItem("Archive/Recycle bin", DatabaseType.Archive.ToString()));
			lstType.Items.Add(new ListItem("Security", DatabaseType.Security.ToString()));
			lblDatabaseName.Text = itemData;
			bool isSelected = false;
			bool hasAdditionalInfo = false;
			DatabaseType dbType = DatabaseType.Content;
			string additionalInfo = string.Empty;
			if (_data != null && _data[itemData] != null)
			{
				DatabaseInfo dbInfo = _data[itemData];
				isSelected = dbInfo.Selected;
				// Only archive and security databases show the second drop-down, labelled "Archive
				// name:" or "Domain:".
				hasAdditionalInfo = dbInfo.Type == DatabaseType.Archive || dbInfo.Type == DatabaseType.Security;
				dbType = dbInfo.Type;
				lstType.SelectedIndex = (int)dbInfo.Type;
				additionalInfo = dbInfo.AdditionalInfo;
				if (hasAdditionalInfo)
					lblAdditionadData.Text = dbInfo.Type == DatabaseType.Archive ? "Archive name:" : "Domain:";
			}
			lstData.Visible = lblAdditionadData.Visible = hasAdditionalInfo;
			// An unselected row also has its type list disabled.
			lstType.Enabled = cbSelected.Checked = isSelected;
			if (hasAdditionalInfo)
			{
				List<string> dataList = GetAdditionalDataList(dbType);
				foreach (string itemName in dataList)
					lstData.Items.Add(itemName);
				// A saved name is only preselected if it is still offered, for example an archive
				// that still exists in some database.
				if (dataList.Contains(additionalInfo))
					lstData.SelectedValue = additionalInfo;
			}
		}
		/// <summary>
		/// Reads every RepeaterItem back into a name-to-settings map, using the label text as the
		/// key. The type is parsed from the drop-down value, which holds the enum name.
		/// </summary>
		private Dictionary<string, DatabaseInfo> ParseInput()
		{
			Dictionary<string, DatabaseInfo> newData = new Dictionary<string, DatabaseInfo>();
			foreach (object control in rptDatabases.Controls)
			{
				if (!(control is RepeaterItem))
					continue;
				RepeaterItem item = control as RepeaterItem;
				Label lblDatabaseName = item.FindControl("lblDatabaseName") as Label;
				CheckBox cbSelected = item.FindControl("cbSelected") as CheckBox;
				DropDownList lstType = item.FindControl("lstType") as DropDownList;
				DropDownList lstData = item.FindControl("lstData") as DropDownList;
				string databaseName = lblDatabaseName.Text;
				DatabaseInfo dbInfo = new DatabaseInfo()
				{
					AdditionalInfo = lstData.SelectedValue,
					Selected = cbSelected.Checked,
					Type = (DatabaseType)Enum.Parse(typeof(DatabaseType), lstType.SelectedValue)
				};
				newData.Add(databaseName, dbInfo);
			}
			return newData;
		}
		/// <summary>
		/// Lists security domain names, or the distinct archive names found across all databases.
		/// It returns an empty list for content databases.
		/// </summary>
		protected List<string> GetAdditionalDataList(DatabaseType dbType)
		{
			List<string> result = new List<string>();
			switch (dbType)
			{
				case DatabaseType.Security:
					result.AddRange(Sitecore.Configuration.Factory.GetDomainNames());
					break;
				case DatabaseType.Archive:
					foreach (Sitecore.Data.Database db in Sitecore.Configuration.Factory.GetDatabases())
					{
						foreach (Sitecore.Data.Archiving.Archive archive in ArchiveManager.GetArchives(db))
						{
							if (!result.Contains(archive.Name))
								result.Add(archive.Name);
						}
					}
					break;
				default:
					break;
			}
			return result;
		}
		/// <summary>
		/// On postback the posted row values are parsed before rebinding, so a changed checkbox or
		/// type survives the rebind and the row shows or hides its extra drop-down. The core,
		/// filesystem, web and v6_master databases are never listed.
		/// </summary>
		protected void RefreshTable()
		{
			if (IsPostBack)
				_data = ParseInput();
			List<string> databaseNames = new List<string>();
			List<string> extraDbNames = new List<string>(new string[] { "core", "filesystem", "web", "v6_master" });
			foreach (string name in Sitecore.Configuration.Factory.GetDatabaseNames())
			{
				if (!extraDbNames.Contains(name))
					databaseNames.Add(name);
			}
			rptDatabases.DataSource = databaseNames;
			rptDatabases.DataBind();
		}
		/// <summary>
		/// Defaults: a database named "security" or "extranet" is selected as a security database
		/// when the domain of the matching name exists. Otherwise a database is selected only if
		/// its provider reports NotConverted, or Converted with the FolderMasterID item present. It
		/// then becomes an archive for "archive", an archive called "recyclebin" for names
		/// containing "ecycle", or content. All other databases, core included, are added as
		/// unselected content.
		/// </summary>
		private static Dictionary<string, DatabaseInfo> LoadDefaultSettings()
		{
			Dictionary<string, DatabaseInfo> result = new Dictionary<string, DatabaseInfo>();
			foreach (Sitecore.Data.Database db in Sitecore.Configuration.Factory.GetDatabases())
			{
				if (db.Name != "core")
				{
					if (db.Name.ToLower() == "security" && Sitecore.Configuration.Factory.GetDomain("sitecore") != null)
					{
						result.Add(db.Name, new DatabaseInfo() { AdditionalInfo = "sitecore", Selected = true, Type = DatabaseType.Security });
						continue;
					}
					else if (db.Name.ToLower() == "extranet" && Sitecore.Configuration.Factory.GetDomain("extranet") != null)
					{
						result.Add(db.Name, new DatabaseInfo() { AdditionalInfo = "extranet", Selected = true, Type = DatabaseType.Security });
						continue;
					}
					else
					{
						Sitecore.V6DBConversion.Providers.DatabaseConversionProvider provider = Sitecore.V6DBConversion.Providers.ProviderFactory.GetProvider(db);
						if (provider != null)
						{
							if (provider.GetDatabaseStatus() == DatabaseStatus.NotConverted || (provider.GetDatabaseStatus() == DatabaseStatus.Converted && Utils.ItemExists(db.Name, SelectDatabases.FolderMasterID)))
							{
								if (db.Name.ToLower() == "archive")
								{
									result.Add(db.Name, new DatabaseInfo() { AdditionalInfo = "archive", Selected = true, Type = DatabaseType.Archive });
									continue;
								}
								else if (db.Name.Contains("ecycle"))
								{
									result.Add(db.Name, new DatabaseInfo() { AdditionalInfo = "recyclebin", Selected = true, Type = DatabaseType.Archive });
									continue;
								}
								else
								{
									result.Add(db.Name, new DatabaseInfo() { AdditionalInfo = string.Empty, Selected = true, Type = DatabaseType.Content });
									continue;
								}
							}
						}
					}
				}
				result.Add(db.Name, new DatabaseInfo() { AdditionalInfo = string.Empty, Selected = false, Type = DatabaseType.Content });
			}
			return result;
		}
		public static string[] GetByType(DatabaseType databaseType)
		{
			return GetByType(databaseType, null);
		}
		/// <summary>
		/// Returns the selected databases of the given type. When requiredItemId is given, a
		/// database is dropped only if its items may be read and the item is missing. Reading is
		/// allowed when there is no provider, when the provider reports Converted, or when it
		/// reports NotConverted and SafeToReadLegasyItems is true. For example, a NotConverted
		/// database without safe legacy reads is returned without checking the item.
		/// </summary>
		public static string[] GetByType(DatabaseType databaseType, ID requiredItemId)
		{
			List<string> result = new List<string>();
			foreach (string databaseName in Sitecore.Configuration.Factory.GetDatabaseNames())
			{
				DatabaseInfo info = Settings[databaseName];
				if (info.Selected && info.Type == databaseType)
				{
					if (requiredItemId != null)
					{
						bool requiredItemExists = false;
						// Security checks are turned off so the item lookup does not depend on the
						// current user's rights.
						using (new SecurityDisabler())
						{
							Database db = Sitecore.Configuration.Factory.GetDatabase(databaseName, true);
							Sitecore.V6DBConversion.Providers.DatabaseConversionProvider provider = Sitecore.V6DBConversion.Providers.ProviderFactory.GetProvider(db);
							requiredItemExists = true;

							if (provider != null)
							{
								DatabaseStatus status = provider.GetDatabaseStatus();
								requiredItemExists = status == DatabaseStatus.Converted || (status == DatabaseStatus.NotConverted && provider.SafeToReadLegasyItems);
							}

							if (requiredItemExists)
								if (db.GetItem(requiredItemId) == null)
									continue;
						}
					}
					result.Add(databaseName);
				}
			}
			return result.ToArray();
		}
		public static Dictionary<string, DatabaseInfo> Settings
		{
			get
			{
				if (_settings == null)
					_settings = LoadDefaultSettings();
				return _settings;
			}
			set { _settings = value; }
		}
		/// <summary>
		/// Replaces the settings with the posted rows, then copies back any old entries whose names
		/// were not in the table, such as the excluded databases. That way they keep their
		/// defaults.
		/// </summary>
		protected void SaveSettings()
		{
			Dictionary<string, DatabaseInfo> oldData = Settings;
			Settings = ParseInput();
			foreach (string key in oldData.Keys)
			{
				if (!Settings.ContainsKey(key))
					Settings.Add(key, oldData[key]);
			}
			ConversionIsAutomatic = rbnAutomaticConversion.Checked;
		}

		public static bool ConversionIsAutomatic
		{
			get
			{
				bool? result = System.Web.HttpContext.Current.Session["SelectDatabases.ConversionIsAutomatic"] as bool?;
				// Returns true when the session holds no value, so conversion is automatic until
				// the user chooses otherwise.
				return !result.HasValue || result.Value;
			}
			set { System.Web.HttpContext.Current.Session["SelectDatabases.ConversionIsAutomatic"] = value; }
		}
	}
}
