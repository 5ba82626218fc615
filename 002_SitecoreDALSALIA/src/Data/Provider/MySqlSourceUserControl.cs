/*
 * Source panel for a MySQL server: it fixes the direction to source and the provider to MySQL, and
 * sends no extra parameters. A start requires a database chosen from the combo box. The Test
 * Connection button shows the test result and, when the test passes with nothing selected yet,
 * runs the Refresh handler so the database list can be filled.
 */
using System;
using System.Collections.Generic;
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
        public MySqlSourceUserControl()
        {
            InitializeComponent();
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
    }
}
