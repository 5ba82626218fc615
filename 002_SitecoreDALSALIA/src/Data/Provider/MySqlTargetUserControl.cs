/*
 * Target panel for a MySQL server: the direction is target, the provider is MySQL, no extra
 * parameters are sent, and the database name is typed rather than picked. Its overwrite flag comes
 * from cbDelete, which the designer sets checked and hidden.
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
