/*
 * Gathers the target SQL Server settings from the page's controls and turns them into a connection
 * string. TestConnection builds the server-and-credentials part, which Test uses as is and
 * Connection extends with the database name. SetArgs fills the controls from saved arguments,
 * while the Load handler sets the authentication choice back to index 0, so a SetArgs call made
 * before Load loses its authentication choice. TestBeforeStart requires a database name before the
 * base check runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Schema;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
using Sitecore.DALSALIA.UI.Properties;
using Sitecore.DALSALIA.UI.Data.Form;
using MessageBox = Sitecore.DALSALIA.UI.Message.MessageBox;

namespace Sitecore.DALSALIA.Data.Provider
{
  public partial class SqlServerTargetUserControl : TestConnectionUserControl
  {
    public SqlServerTargetUserControl()
    {
      InitializeComponent();
    }

    public override string Connection
    {
      get
      {
        // TestConnection builds a new builder on every read, so setting the catalog here never
        // changes what Test connects with.
        SqlConnectionStringBuilder sb = TestConnection;
        sb.InitialCatalog = tbTargetDatabase.Text;
        return sb.ToString();
      }
    }

    public override bool DeleteIfExist
    {
      get
      {
        return cbDelete.Checked;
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
        return new Dictionary<string, string>();
      }
    }

    public override DataSource Provider
    {
      get
      {
        return global::Sitecore.DALSALIA.Data.DataSource.SQLSERVER;
      }
    }

    /// <summary>
    /// Index 0 is "Sql Server Authentication" and index 1 is "Windows Authentication", following
    /// the item order in the designer, so reordering those items swaps which branch uses the login
    /// and password.
    /// </summary>
    private SqlConnectionStringBuilder TestConnection
    {
      get
      {
        SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder()
         {
           DataSource = tbTargetServer.Text
         };

        if (cbTargetAuthentication.SelectedIndex == 0)
        {
          sb.UserID = tbTargetLogin.Text;
          sb.Password = tbTargetPassword.Text;
        }
        else
        {
          sb.IntegratedSecurity = true;
        }

        return sb;  
      }
    }

    public override void SetArgs(ProviderArgs args)
    {
      // The builder returns empty strings for keys that are absent, so a connection string without
      // credentials clears the login and password boxes.
      SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder(args.ConnectionString);
      tbTargetServer.Text = connectionBuilder.DataSource;
      tbTargetPassword.Text = connectionBuilder.Password;
      tbTargetLogin.Text = connectionBuilder.UserID;
      tbTargetDatabase.Text = connectionBuilder.InitialCatalog;

      // Setting the index raises SelectedIndexChanged, which shows or hides the credential fields
      // to match.
      if (connectionBuilder.IntegratedSecurity)
      {
        cbTargetAuthentication.SelectedIndex = 1;
      }
      else
      {
        cbTargetAuthentication.SelectedIndex = 0;
      }

      cbDelete.Checked = args.DeleteIfExist;
    }

    public override TestResult Test()
    {
      if (tbTargetServer.Text.IsBlank())
      {
        string serverText = Resources.SERVER;
        return new TestResult(new ArgumentNullException(serverText, Resources.CANNOT_BE_NULL_OR_EMPTY.FormatWith(serverText)));
      }

      // This string has no initial catalog, so the test reaches the server but not the chosen
      // database.
      SQLServerProvider provider = new SQLServerProvider(TestConnection.ToString());
      try
      {
        SchemaManager.ExistsAndIsNotEmpty(provider, true);
      }
      catch (Exception ex)
      {
        // Any exception from the check becomes a failed result instead of propagating to the click
        // handler.
        return new TestResult(ex);
      }

      return TestResult.SuccessfulTestResult;
    }

    public override bool TestBeforeStart()
    {
      // A blank name shows a message and returns false without running the base check.
      if (tbTargetDatabase.Text.IsBlank())
      {
        MessageBox.CannotBeEmpty(Resources.TARGET_DATABASE);
        return false;
      }

      return base.TestBeforeStart();
    }

    private void SqlServerTargetUserControl_Load(object sender, EventArgs e)
    {
      cbTargetAuthentication.SelectedIndex = 0;
    }

    private void btTargetTestConnection_Click(object sender, EventArgs e)
    {
      TestResult result = Test();
      MessageBox.TestResultShow(result, DirectionType);
    }

    private void cbTargetAuthentication_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Hidden boxes keep their text, but TestConnection reads them only when index 0 is selected.
      if (cbTargetAuthentication.SelectedIndex == 0)
      {
        tbTargetLogin.Visible = true;
        tbTargetPassword.Visible = true;
        lTargetLogin.Visible = true;
        lTargetPassword.Visible = true;
      }
      else
      {
        tbTargetLogin.Visible = false;
        tbTargetPassword.Visible = false;
        lTargetLogin.Visible = false;
        lTargetPassword.Visible = false;
      }
    }
  }
}
