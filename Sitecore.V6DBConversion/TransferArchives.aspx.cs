/*
 * Admin page that moves archive items out of selected databases, and it works in two requests. The
 * first request fills the database lists, and the Convert click stores the original-to-target
 * database name mapping in the session. The click then opens a frame whose query string carries
 * action=start, the chosen databases and the delete options. That second request runs the transfer
 * in OnInit and ends the response before normal page processing.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using HtmlAgilityPack;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Sites;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Processors;
using Sitecore.V6DBConversion.Web;

namespace Sitecore.V6DBConversion
{
    public class TransferArchives : AdminPage
    {
        private static readonly ID ArchiveItemTemplateId = Sitecore.Data.ID.Parse("{BF2B8DA2-3CBA-485D-8F85-3788B8AFBDBF}");
        private static readonly string SessionKeyPrefix = "TransferArchives";
        protected MultiView mlvMain;
        protected View viewConversion;
        protected HtmlForm mainForm;
        protected CheckBoxList cblDatabases;
        protected TextBox originalDatabase1;
        protected DropDownList lstTargetDatabase1;
        protected TextBox originalDatabase2;
        protected DropDownList lstTargetDatabase2;
        protected TextBox originalDatabase3;
        protected DropDownList lstTargetDatabase3;
        protected TextBox originalDatabase4;
        protected DropDownList lstTargetDatabase4;
        protected CheckBox cbDeleteConverted;
        protected CheckBox cbDeleteConflicted;
        protected Button btnConvert;
        protected Panel pnlResponse;
        protected View viewNoData;
        private NameValueCollection _databaseMapping = new NameValueCollection();
        
        protected override void OnInit(EventArgs e)
        {
            // Only a plain GET with action=start does the work; Response.End stops the rest of the
            // page lifecycle for that request.
            if(!IsPostBack && Request.QueryString["action"] == "start")
            {
                StartProcessing();
                Response.End();
            }

            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Each target list starts with an empty entry, so a row can be left unmapped.
                DropDownList[] ddls = new[] {lstTargetDatabase1, lstTargetDatabase2, lstTargetDatabase3, lstTargetDatabase4};
                foreach (DropDownList ddl in ddls)
                {
                    ddl.Items.Add(string.Empty);
                }

                string[] databases = Factory.GetDatabaseNames();
                foreach (string database in databases)
                {
                    if (database == "filesystem") continue;
                    foreach (DropDownList ddl in ddls)
                    {
                        ddl.Items.Add(database);
                    }
                }

                string[] dbs = SelectDatabases.GetByType(SelectDatabases.DatabaseType.Archive, ArchiveItemTemplateId);
                Utils.AddRange(cblDatabases.Items, dbs, true);

                // The page shows the no-data view when no archive database was found.
                mlvMain.SetActiveView(cblDatabases.Items.Count == 0 ? viewNoData : viewConversion);
            }
        }

        protected void OnConvertClick(object sender, EventArgs e)
        {
            string[] dbs = Utils.GetSelectedValues(cblDatabases);
            if (dbs.Length == 0)
            {
                return;
            }

            AddDatabaseMapping(originalDatabase1.Text, lstTargetDatabase1.SelectedValue);
            AddDatabaseMapping(originalDatabase2.Text, lstTargetDatabase2.SelectedValue);
            AddDatabaseMapping(originalDatabase3.Text, lstTargetDatabase3.SelectedValue);
            AddDatabaseMapping(originalDatabase4.Text, lstTargetDatabase4.SelectedValue);

            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("action", "start");
            // The selected databases are joined with "|", and StartProcessing splits them on the
            // same character.
            parameters.Add("databases", string.Join("|", dbs));
            // bool.ToString gives "True" or "False", which StartProcessing compares to "true"
            // ignoring case.
            parameters.Add("DeleteConverted", cbDeleteConverted.Checked.ToString());
            parameters.Add("DeleteConflicted", cbDeleteConflicted.Checked.ToString());

            // The mapping goes through the session instead of the query string; StartProcessing
            // reads it back under the same key.
            Session[SessionKeyPrefix + "Mapping"] = _databaseMapping;

            Utils.ShowFrame(pnlResponse, parameters);
        }

        private void StartProcessing()
        {
            string[] dbs = Request.QueryString["databases"].Split('|');
            bool deleteConverted = string.Equals(Request.QueryString["DeleteConverted"], "true", StringComparison.OrdinalIgnoreCase);
            bool deleteConflicted = string.Equals(Request.QueryString["DeleteConflicted"], "true", StringComparison.OrdinalIgnoreCase);
            NameValueCollection databaseNameMapping = Session[SessionKeyPrefix + "Mapping"] as NameValueCollection;

            foreach (string db in dbs)
            {
                ProcessDatabase(db, databaseNameMapping, deleteConverted, deleteConflicted);
            }

            Utils.Out("Transfering is completed");
        }

        public ProcessingResult ProcessDatabase(string databaseName, NameValueCollection databaseNameMapping, bool deleteConverted, bool deleteConflicted)
        {
            // A missing session mapping becomes an empty collection.
            _databaseMapping = databaseNameMapping ?? new NameValueCollection();

            TransferArchiveProcessor processor = new TransferArchiveProcessor(new DefaultOutput());
            processor.DeleteConverted = deleteConverted;
            processor.DatabaseNameMapping = _databaseMapping;
            processor.DeleteConflicted = deleteConflicted;

            Utils.Out("<b>Transfering archive items from database '{0}'</b>".FormatWith(HttpUtility.HtmlEncode(databaseName)));

            // Each database is read through SelectDatabases.Settings under the same name, so only
            // names that it lists can be processed.
            ProcessingResult result = processor.Process(Factory.GetDatabase(databaseName, true), SelectDatabases.Settings[databaseName].AdditionalInfo);

            Utils.Out("Done.");

            return result;
        }

        /// <summary>
        /// A row is mapped only when both the original name and the target are filled in; otherwise
        /// it is ignored.
        /// </summary>
        private void AddDatabaseMapping(string originalName, string newName)
        {
            if (string.IsNullOrEmpty(originalName) || string.IsNullOrEmpty(newName))
            {
                return;
            }

            _databaseMapping.Add(originalName, newName);
        }
    }
}
