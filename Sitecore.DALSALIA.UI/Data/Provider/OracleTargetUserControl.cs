/*
 * Collects the Oracle target instance, system password, tablespace, target schema and driver
 * version. Connection and Parameters describe the schema the conversion writes to. Test connects
 * separately as the system user through TestConnection and only checks that a connection opens.
 * SetArgs restores the fields from saved ProviderArgs, and TestBeforeStart stops the start while
 * tablespace or schema is blank. The Load handler fills the version list once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Sitecore.DALSALIA.Schema;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
using Sitecore.DALSALIA.UI.Message;
using Sitecore.DALSALIA.UI.Properties;
using MessageBox = Sitecore.DALSALIA.UI.Message.MessageBox;

namespace Sitecore.DALSALIA.Data.Provider
{
    public partial class OracleTargetUserControl : TestConnectionUserControl
    {
        public override string Connection
        {
            get
            {
                // For instance XE and schema sccore this begins Data Source=XE;User ID=sccore.
                // Pooling=false means each open creates a new physical connection instead of
                // reusing a pooled one.
                return string.Concat(new[]
                {
                    "Data Source=",
                    this.tbTargetServer.Text,
                    ";User ID=",
                    this.tbTargetDatabase.Text,
                    ";Password=",
                    this.tbTargetDatabase.Text,
                    ";Pooling=false"
                });
            }
        }

        public override bool DeleteIfExist
        {
            get
            {
                // The checkbox is hidden and starts checked, so this is true unless SetArgs
                // restored false.
                return this.cbDelete.Checked;
            }
        }

        public override DirectionType DirectionType
        {
            get
            {
                return DirectionType.TARGET;
            }
        }

        public override IDictionary<string, string> Parameters
        {
            get
            {
                // tablespace and systempassword are always present, even when blank. oraversion is
                // added only for a concrete version, not for blank or "Auto".
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    {
                        "tablespace",
                        this.tbTargetTBN.Text
                    },
                    {
                        "systempassword",
                        this.tbTargetPassword.Text
                    }
                };
                if (this.odpVersionCombo.Text != string.Empty && this.odpVersionCombo.Text != "Auto") parameters.Add("oraversion", this.odpVersionCombo.Text);
                return parameters;
            }
        }

        public override DataSource Provider
        {
            get
            {
                return DataSource.ORACLE;
            }
        }

        private string TestConnection
        {
            get
            {
                // Test uses this instead of Connection: it logs in as the system user with the
                // System Password field, so it works before the target schema exists.
                return "Data Source=" + this.tbTargetServer.Text + ";User ID=system;Password=" + this.tbTargetPassword.Text;
            }
        }

        public OracleTargetUserControl()
        {
            this.InitializeComponent();
        }

        public override void SetArgs(ProviderArgs args)
        {
            // Only Data Source and User ID are read from the string, matched by prefix and
            // ignoring case. The system password and tablespace come from Parameters instead, and
            // a key that is absent leaves its field unchanged.
            string[] parts = args.ConnectionString.Split(new char[]
            {
                ';'
            });
            for (int i = 0; i < parts.Length; i++)
            {
                string text = parts[i];
                if (text.StartsWith("Data Source=", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.tbTargetServer.Text = text.Substring("Data Source=".Length);
                }
                else if (text.StartsWith("User ID=", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.tbTargetDatabase.Text = text.Substring("User ID=".Length);
                }
            }
            if (args.Parameters.ContainsKey("systempassword")) { this.tbTargetPassword.Text = args.Parameters["systempassword"]; }
            if (args.Parameters.ContainsKey("tablespace")) { this.tbTargetTBN.Text = args.Parameters["tablespace"]; }
            // Unlike the other fields, this is always overwritten from args.
            this.cbDelete.Checked = args.DeleteIfExist;
        }

        public override TestResult Test()
        {
            // A blank instance fails at once, without contacting the server.
            if (this.tbTargetServer.Text.IsBlank())
            {
                string paramName = Resources.DATASOURCE;
                return new TestResult(new ArgumentNullException(paramName, Resources.CANNOT_BE_NULL_OR_EMPTY.FormatWith(new object[]
                {
                    Resources.DATASOURCE
                })));
            }
            DbProvider dbProvider = new OracleProvider(this.TestConnection);
            try
            {
                // Only opening and disposing the connection is checked. The schema and tablespace
                // are not examined, and any exception becomes a failed TestResult.
                using (IDbConnection dbConnection = dbProvider.CreateConnection())
                {
                    dbConnection.Open();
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
            // The tablespace is checked before the schema, so only the first blank field is
            // reported. When both are filled, the base class's checks decide.
            if (this.tbTargetTBN.Text.IsBlank())
            {
                MessageBox.CannotBeEmpty(Resources.TNS);
                return false;
            }
            if (this.tbTargetDatabase.Text.IsBlank())
            {
                MessageBox.CannotBeEmpty(Resources.TARGET_DATABASE);
                return false;
            }
            return base.TestBeforeStart();
        }

        private void btnSourceTest_Click(object sender, EventArgs e)
        {
            TestResult testResult = this.Test();
            MessageBox.TestResultShow(testResult, this.DirectionType);
        }

        private void OracleTargetUserControl_Load(object sender, EventArgs e)
        {
            // The designer adds only "Auto", so fewer than two items means the versions are not
            // loaded yet; this keeps repeated Load events from adding duplicates.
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
