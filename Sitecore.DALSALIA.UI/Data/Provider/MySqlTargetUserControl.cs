/*
 * Target panel for a MySQL server: the direction is target, the provider is MySQL, no extra
 * parameters are sent, and the database name is typed rather than picked. Its overwrite flag comes
 * from cbDelete, which the designer sets checked and hidden.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
using Sitecore.DALSALIA.UI.Message;
using Sitecore.DALSALIA.UI.Properties;

namespace Sitecore.DALSALIA.Data.Provider
{
    public partial class MySqlTargetUserControl : TestConnectionUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MySqlTargetUserControl"/> class.
        /// </summary>
        public MySqlTargetUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The saved connection string; the connection keeps the options it holds that the panel
        /// doesn't show, such as the port.
        /// </summary>
        private string savedConnection = string.Empty;

        public override string Connection
        {
            get
            {
                MySqlConnectionStringBuilder cs = TestConnection;
                cs.Database = tbTargetDatabase.Text;
                return cs.ToString();
            }
        }

        /// <summary>
        /// The server and credentials without a database, which the migration creates.
        /// </summary>
        private MySqlConnectionStringBuilder TestConnection
        {
            get
            {
                var cs = new MySqlConnectionStringBuilder(savedConnection);
                cs.Server = tbTargetServer.Text;
                cs.UserID = tbTargetLogin.Text;
                cs.Password = tbTargetPassword.Text;
                cs.Database = string.Empty;
                return cs;
            }
        }

        /// <summary>
        /// The flag is read fresh on each call, so ProviderArgs picks up whatever state the check
        /// box has at that moment.
        /// </summary>
        public override bool DeleteIfExist
        {
            get
            {
                return cbDelete.Checked;
            }
        }

        public override DirectionType DirectionType
        {
            get { return DirectionType.TARGET; }
        }

        public override IDictionary<string, string> Parameters
        {
            get { return new Dictionary<string, string>(); }
        }

        public override DataSource Provider
        {
            get { return DataSource.MYSQL; }
        }

        public override void SetArgs(ProviderArgs args)
        {
            var cs = new MySqlConnectionStringBuilder(args.ConnectionString);
            savedConnection = args.ConnectionString;
            tbTargetServer.Text = cs.Server;
            tbTargetLogin.Text = cs.UserID;
            tbTargetPassword.Text = cs.Password;
            tbTargetDatabase.Text = cs.Database;
            cbDelete.Checked = args.DeleteIfExist;
        }

        /// <summary>
        /// Opens a connection to the server only; any error becomes a failed TestResult.
        /// </summary>
        public override TestResult Test()
        {
            if (tbTargetServer.Text.IsBlank())
            {
                string fieldName = Resources.SERVER;
                return new TestResult(new ArgumentNullException(fieldName, Resources.CANNOT_BE_NULL_OR_EMPTY.FormatWith(fieldName)));
            }

            try
            {
                using (var connection = new MySqlConnection(TestConnection.ToString()))
                {
                    connection.Open();
                }
            }
            catch (Exception ex)
            {
                return new TestResult(ex);
            }

            return TestResult.SuccessfulTestResult;
        }

        public override bool TestBeforeStart()
        {
            // A blank name, as judged by IsBlank, stops here with a message before any connection
            // attempt; otherwise the base class's test decides.
            if (tbTargetDatabase.Text.IsBlank())
            {
                MessageBox.CannotBeEmpty(Resources.TARGET_DATABASE);
                return false;
            }
            return base.TestBeforeStart();
        }

        /// <summary>
        /// Handles the Click event of the btnTargetTest control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnTargetTest_Click(object sender, EventArgs e)
        {
            // Unlike the source panel, a passing test loads no database list here, since the
            // target name is typed into a text box.
            TestResult result = Test();
            MessageBox.TestResultShow(result, DirectionType);
        }
    }
}
