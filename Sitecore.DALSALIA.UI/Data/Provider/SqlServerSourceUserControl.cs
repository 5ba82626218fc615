/*
 * Turns the page's server, sign-in and database fields into a SQL Server connection string, and
 * fills those fields back from one. Test and the Test Connection button both build that string
 * through Connection, and a blank server fails before any connection is tried. The two combo boxes
 * drive the layout: their SelectedIndexChanged handlers show or hide controls and relabel the
 * shared Browse/Refresh button. Browse opens a file picker or reloads the database list, depending
 * on that label.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Schema;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
using Sitecore.DALSALIA.UI.Message;
using Sitecore.DALSALIA.UI.Properties;
using WinForms = System.Windows.Forms;

namespace Sitecore.DALSALIA.Data.Provider
{
  public partial class SqlServerSourceUserControl : TestConnectionUserControl, IProviderArgsBuilder
  {

    /// <summary>
    /// Rebuilt from the current controls on every read, so it always reflects what is on screen at
    /// that moment.
    /// </summary>
    public override string Connection
    {
      get
      {
        SqlConnectionStringBuilder cs = new SqlConnectionStringBuilder();

        cs.DataSource = this.tbSourceServer.Text;

        // Index 0 is "Sql Server Authentication" and index 1 is "Windows Authentication", in the
        // order the designer adds them.
        if (this.cbSourceAuthentication.SelectedIndex == 0)
        {
          cs.UserID = this.tbSourceLogin.Text;
          cs.Password = this.tbSourcePassword.Text;
        }
        else
          cs.IntegratedSecurity = true;

        // Index 1 is "File on the Disk". A blank file path, or no database selected, adds no
        // database setting at all, so the string then names only the server and the credentials.
        if (this.cbSourceLocation.SelectedIndex == 1)
        {
          if (!this.tbSourceFile.Text.IsBlank())
            cs.AttachDBFilename = this.tbSourceFile.Text;
        }
        else if (this.cbSourceDatabase.SelectedIndex >= 0)
          cs.InitialCatalog = (string)this.cbSourceDatabase.SelectedItem;

        return cs.ToString();
      }
    }

    public override DataSource Provider
    {
      get { return DataSource.SQLSERVER; }
    }

    public override DirectionType DirectionType
    {
      get { return DirectionType.SOURCE; }
    }

    public override IDictionary<string, string> Parameters
    {
      get { return new Dictionary<string, string>(); }
    }

    public SqlServerSourceUserControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Any exception from the schema check, including a failed connection, is returned as a failed
    /// TestResult rather than thrown.
    /// </summary>
    public override Test.Data.TestResult Test()
    {
      if (this.tbSourceServer.Text.IsBlank())
      {
        string fieldName = Resources.SERVER;
        return new TestResult(
          new ArgumentNullException(
            fieldName
            , Resources.CANNOT_BE_NULL_OR_EMPTY.FormatWith(fieldName)));
      }

      SQLServerProvider provider = new SQLServerProvider(this.Connection);

      try
      {
        SchemaManager.ExistsAndIsNotEmpty(provider, true);
      }
      catch (Exception ex)
      {
        return new TestResult(ex);
      }

      return TestResult.SuccessfulTestResult;
    }

    /// <summary>
    /// Setting SelectedIndex here fires the change handlers, so the visible controls follow the
    /// loaded settings. Login and password are copied even when integrated security is on; they
    /// stay hidden but keep their values.
    /// </summary>
    public override void SetArgs(ProviderArgs args)
    {
      SqlConnectionStringBuilder cs = new SqlConnectionStringBuilder(args.ConnectionString);
      this.tbSourceServer.Text = cs.DataSource;
      this.tbSourcePassword.Text = cs.Password;
      this.tbSourceLogin.Text = cs.UserID;
      if (cs.IntegratedSecurity)
      {
        this.cbSourceAuthentication.SelectedIndex = 1;
      }
      else
      {
        this.cbSourceAuthentication.SelectedIndex = 0;
      }

      // A non-empty AttachDBFilename switches the page to file mode. Otherwise the page goes to
      // deployed mode, and no database is selected from the string.
      if (!String.IsNullOrEmpty(cs.AttachDBFilename))
      {
        this.cbSourceLocation.SelectedIndex = 1;
        this.tbSourceFile.Text = cs.AttachDBFilename ?? string.Empty;
      }
      else
      {
        this.cbSourceLocation.SelectedIndex = 0;
      }
    }

    public override bool TestBeforeStart()
    {
      // Each location mode requires its own field: a selected database when deployed, a non-blank
      // path when using a file.
      if (this.cbSourceLocation.SelectedIndex == 0 && this.cbSourceDatabase.SelectedIndex < 0)
      {
        MessageBox.CannotBeEmpty(Resources.SOURCE_DATABASE);
        return false;
      }
      else if (this.cbSourceLocation.SelectedIndex == 1 && this.tbSourceFile.Text.IsBlank())
      {
        MessageBox.CannotBeEmpty(Resources.SOURCE_FILE);
        return false;
      }

      return base.TestBeforeStart();
    }

    /// <summary>
    /// The earlier index is kept if it still fits the new list, and otherwise the first item is
    /// selected. For example, index 3 with a new list of two names selects index 0. An empty list
    /// leaves nothing selected.
    /// </summary>
    private void LoadDatabaseList(IEnumerable<string> databases)
    {
      int selectedIndex = this.cbSourceDatabase.SelectedIndex;
      this.cbSourceDatabase.Items.Clear();
      foreach (string db in databases)
      {
        this.cbSourceDatabase.Items.Add(db);
      }
      if (this.cbSourceDatabase.Items.Count > 0)
      {
        int index = selectedIndex > -1 && selectedIndex < this.cbSourceDatabase.Items.Count ? selectedIndex : 0;
        this.cbSourceDatabase.SelectedIndex = index;
      }
    }

    /// <summary>
    /// Also fires both change handlers, which set the first visible layout and the button label.
    /// </summary>
    private void SqlServerSourceUserControl_Load(object sender, EventArgs e)
    {
      this.cbSourceAuthentication.SelectedIndex = 0; // SQL Server Authentication
      this.cbSourceLocation.SelectedIndex = 0; // Deployed db on Server.
    }

    private void btSourceTestConnection_Click(object sender, EventArgs e)
    {
      TestResult result = this.Test();
      MessageBox.TestResultShow(result, this.DirectionType);
      // A successful test in deployed mode with no database chosen fills the list automatically
      // through the Refresh path.
      if (result.IsOk && this.cbSourceLocation.SelectedIndex == 0 && this.cbSourceDatabase.SelectedIndex < 0)
      {
        this.btnSourceBrowse_Click(this, new EventArgs());
      }
    }

    private void btnSourceBrowse_Click(object sender, EventArgs e)
    {
      // The button label, set by the location handler, decides the action. On a SqlException the
      // database list keeps its earlier contents.
      if (this.btnSourceBrowse.Text == Resources.BROWSE_TITLE)
      {
        if (this.openFileDialog.ShowDialog() == WinForms.DialogResult.OK)
        {
          this.tbSourceFile.Text = this.openFileDialog.FileName;
        }
      }
      else
      {
        try
        {
          this.LoadDatabaseList(SchemaManager.GetSqlDatabases(this.Connection));
        }
        catch (SqlException)
        {
        }
      }
    }

    private void cbSourceAuthentication_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.cbSourceAuthentication.SelectedIndex == 0)
      {
        this.lSourceLogin.Visible = true;
        this.lSourcePassword.Visible = true;
        this.tbSourceLogin.Visible = true;
        this.tbSourcePassword.Visible = true;
      }
      else
      {
        this.lSourceLogin.Visible = false;
        this.lSourcePassword.Visible = false;
        this.tbSourceLogin.Visible = false;
        this.tbSourcePassword.Visible = false;
      }
    }

    /// <summary>
    /// cbSourceDatabase and tbSourceFile share one position in the designer, so exactly one of them
    /// is shown at a time.
    /// </summary>
    private void cbSourceLocation_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.cbSourceLocation.SelectedIndex == 1)
      {
        this.cbSourceDatabase.Visible = false;
        this.tbSourceFile.Visible = true;
        this.lSourceFile.Text = Resources.FILE_TITLE;
        this.btnSourceBrowse.Text = Resources.BROWSE_TITLE;
      }
      else
      {
        this.cbSourceDatabase.Visible = true;
        this.tbSourceFile.Visible = false;
        this.lSourceFile.Text = Resources.DATABASE_TITLE;
        this.btnSourceBrowse.Text = Resources.REFRESH_TITLE;
      }
    }
  }
}
