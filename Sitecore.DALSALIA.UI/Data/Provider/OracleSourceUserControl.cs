/*
 * Collects the Oracle source instance, schema and password and turns them into a
 * semicolon-separated connection string, plus an optional driver-version parameter. SetArgs
 * restores these fields from saved ProviderArgs by reading the same keys back. Test needs a
 * non-blank instance, then builds an OracleProvider from Connection and Parameters and asks
 * SchemaManager to check the schema. Any exception from that check becomes a failed TestResult.
 * The Test Connection button shows that result, and the Load handler fills the version list once.
 */
using Sitecore.DALSALIA.Schema;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
using Sitecore.DALSALIA.UI.Message;
using Sitecore.DALSALIA.UI.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MessageBox = Sitecore.DALSALIA.UI.Message.MessageBox;

namespace Sitecore.DALSALIA.Data.Provider
{
    public partial class OracleSourceUserControl : TestConnectionUserControl
    {
        public override string Connection
        {
            get
            {
                // With instance XE, schema sccore and password pw this gives Data Source=XE;User
                // ID=sccore;Password=pw, the three prefixes SetArgs parses back.
                return "Data Source=" + this.tbSourceServer.Text + ";User ID=" + this.tbSourceUser.Text + ";Password=" + this.tbSourcePassword.Text;
            }
        }

        public override DirectionType DirectionType
        {
            get
            {
                return DirectionType.SOURCE;
            }
        }

        public override System.Collections.Generic.IDictionary<string, string> Parameters
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                // The oraversion key is added only for a concrete version; blank or "Auto" leaves
                // the dictionary empty.
                if (this.odpVersionCombo.Text != string.Empty && this.odpVersionCombo.Text != "Auto") result.Add("oraversion", this.odpVersionCombo.Text);
                return result;
            }
        }

        public override DataSource Provider
        {
            get
            {
                return DataSource.ORACLE;
            }
        }

        public OracleSourceUserControl()
        {
            this.InitializeComponent();
        }

        public override void SetArgs(ProviderArgs args)
        {
            // Parts are matched by prefix, ignoring case, so their order does not matter and
            // unknown keys are skipped. A field whose key is absent keeps its current text.
            string[] parts = args.ConnectionString.Split(new char[]
            {
                ';'
            });
            for (int i = 0; i < parts.Length; i++)
            {
                string text = parts[i];
                if (text.StartsWith("Data Source=", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.tbSourceServer.Text = text.Substring("Data Source=".Length);
                }
                else if (text.StartsWith("User ID=", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.tbSourceUser.Text = text.Substring("User ID=".Length);
                }
                else if (text.StartsWith("Password=", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.tbSourcePassword.Text = text.Substring("Password=".Length);
                }
            }
            if (args.Parameters.ContainsKey("oraversion")) { this.odpVersionCombo.Text = args.Parameters["oraversion"]; }
        }

        public override TestResult Test()
        {
            // A blank instance fails at once, without contacting the server.
            if (this.tbSourceServer.Text.IsBlank())
            {
                string paramName = Resources.DATASOURCE;
                return new TestResult(new ArgumentNullException(paramName, Resources.CANNOT_BE_NULL_OR_EMPTY.FormatWith(new object[]
                {
                    Resources.DATASOURCE
                })));
            }
            OracleProvider oracleProvider = new OracleProvider(this.Connection, this.Parameters);
            try
            {
                // Any exception thrown here is caught below and returned as a failed result rather
                // than propagated.
                SchemaManager.ExistsAndIsNotEmpty(oracleProvider, true);
            }
            catch (Exception ex)
            {
                return new TestResult(ex);
            }
            return TestResult.SuccessfulTestResult;
        }

        private void btnSourceTest_Click(object sender, EventArgs e)
        {
            TestResult testResult = this.Test();
            MessageBox.TestResultShow(testResult, this.DirectionType);
        }

        private void OracleSourceUserControl_Load(object sender, EventArgs e)
        {
            // The designer adds only "Auto", so fewer than two items means the installed versions
            // are not loaded yet; a repeated Load event then adds no duplicates.
            if (this.odpVersionCombo.Items.Count < 2)
            {
                var manager = new Sitecore.Data.Provider.Oracle.OracleApiManager(new Dictionary<string, string>());
                var versionList = manager.GetOdpNetVersions();
                foreach (var version in versionList)
                {
                    this.odpVersionCombo.Items.Add(version);
                }
            }
        }
    }
}
