/*
 * Source panel for a MySQL server: it fixes the direction to source and the provider to MySQL, and
 * sends no extra parameters. A start requires a database chosen from the combo box. The Test
 * Connection button shows the test result and, when the test passes with nothing selected yet,
 * runs the Refresh handler so the database list can be filled.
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
    public partial class MySqlSourceUserControl : TestConnectionUserControl
    {
        /// <summary>
        /// The saved connection string; Connection keeps the options it holds that the panel doesn't
        /// show, such as the port.
        /// </summary>
        private string savedConnection = string.Empty;

        public MySqlSourceUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilt from the controls on every read; with no database selected it names none.
        /// </summary>
        public override string Connection
        {
            get
            {
                var cs = new MySqlConnectionStringBuilder(savedConnection);
                cs.Server = tbSourceServer.Text;
                cs.UserID = tbSourceLogin.Text;
                cs.Password = tbSourcePassword.Text;
                cs.Database = cbSourceDatabase.SelectedIndex >= 0 ? (string) cbSourceDatabase.SelectedItem : string.Empty;
                return cs.ToString();
            }
        }

        public override DirectionType DirectionType
        {
            get { return DirectionType.SOURCE; }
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
            tbSourceServer.Text = cs.Server;
            tbSourceLogin.Text = cs.UserID;
            tbSourcePassword.Text = cs.Password;
            if (!cs.Database.IsBlank())
            {
                LoadDatabaseList(new[] { cs.Database });
            }
        }

        /// <summary>
        /// A blank server fails before any connection is tried; otherwise the test opens a
        /// connection, and any error becomes a failed TestResult.
        /// </summary>
        public override TestResult Test()
        {
            if (tbSourceServer.Text.IsBlank())
            {
                string fieldName = Resources.SERVER;
                return new TestResult(new ArgumentNullException(fieldName, Resources.CANNOT_BE_NULL_OR_EMPTY.FormatWith(fieldName)));
            }

            try
            {
                using (var connection = new MySqlConnection(Connection))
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
            // The selection check runs before the base class's connection test, so an empty choice
            // is reported without connecting to the server.
            if (cbSourceDatabase.SelectedIndex < 0)
            {
                MessageBox.CannotBeEmpty(Resources.SOURCE_DATABASE);
                return false;
            }
            return base.TestBeforeStart();
        }

        /// <summary>
        /// Loads the database list.
        /// </summary>
        /// <param name="databases">The databases.</param>
        private void LoadDatabaseList(IEnumerable<string> databases)
        {
            // The old index is saved first because clearing the items resets the selection.
            int curentIndex = cbSourceDatabase.SelectedIndex;
            cbSourceDatabase.Items.Clear();
            foreach (string database in databases)
            {
                cbSourceDatabase.Items.Add(database);
            }
            if (cbSourceDatabase.Items.Count > 0)
            {
                // The old index is restored if it is still in range, else the first item is
                // chosen. For example, old index 3 with two new items selects 0. An empty list
                // leaves nothing selected, so TestBeforeStart will then refuse to start.
                int index = curentIndex > -1 && (curentIndex < cbSourceDatabase.Items.Count)
                                ? curentIndex
                                : 0;
                cbSourceDatabase.SelectedIndex = index;
            }
        }

        private void btnSourceTest_Click(object sender, EventArgs e)
        {
            TestResult result = Test();
            MessageBox.TestResultShow(result, DirectionType);
            // Loading only happens when nothing is selected yet, so a successful retest keeps the
            // user's current choice.
            if (result.IsOk && cbSourceDatabase.SelectedIndex < 0)
            {
                btnSourceRefresh_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// Lists the server's databases; on a MySqlException the list keeps its earlier contents.
        /// </summary>
        private void btnSourceRefresh_Click(object sender, EventArgs e)
        {
            var cs = new MySqlConnectionStringBuilder(Connection);
            cs.Database = string.Empty;
            var databases = new List<string>();
            try
            {
                using (var connection = new MySqlConnection(cs.ToString()))
                {
                    connection.Open();
                    using (var command = new MySqlCommand("SHOW DATABASES", connection))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            databases.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (MySqlException)
            {
                return;
            }

            LoadDatabaseList(databases);
        }
    }
}
