/*
 * The settings wizard: one dialog with a source group and a target group. Each group picks a data
 * provider from a list and hosts that provider's panel, filled from the saved settings once the
 * panel has loaded. The chosen list indexes are kept in AppContext for the next time the wizard
 * opens. Start runs both panels' checks and, when both pass, closes with OK and both sides'
 * arguments.
 */
namespace Sitecore.DALSALIA.UI
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using Sitecore.DALSALIA.Data;
  using Sitecore.DALSALIA.Data.Provider;
  using Sitecore.DALSALIA.UI.Controls.Data;
  using Sitecore.DALSALIA.UI.Data.Form;
  using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
  using Sitecore.DALSALIA.UI.Properties;
  using AppContext = Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls.Data.AppContext;

  /// <summary>
  /// Callers read SourceArgs and TargetArgs only after an OK result; Cancel closes without setting
  /// either of them.
  /// </summary>
  public class DCWizard : Form
  {
    private GroupBox gbSource;
    private GroupBox gbTarget;
    private Label lSourceProvider;
    private Label lTargetProvider;
    private ComboBox cbSourceProvider;
    private ComboBox cbTargetProvider;
    private Panel pnSource;
    private Panel pnTarget;
    private Button btnStart;
    private Button btnCancel;

    public DCWizard()
    {
      InitializeComponent();

      // Both lists hold the enum values in the same order, so an index saved in AppContext maps
      // back to the same DataSource.
      foreach (DataSource provider in Enum.GetValues(typeof (DataSource)))
      {
        cbSourceProvider.Items.Add(provider);
        cbTargetProvider.Items.Add(provider);
      }

      // Setting the index raises SelectedIndexChanged, which InitializeComponent has already
      // wired, so these two lines build the first source and target panels.
      cbSourceProvider.SelectedIndex = AppContext.Source;
      cbTargetProvider.SelectedIndex = AppContext.Target;
    }

    public ProviderArgs SourceArgs { get; private set; }

    public ProviderArgs TargetArgs { get; private set; }

    /// <summary>
    /// The panel's own Load handler runs first (the SQL Server panels reset their choices there),
    /// then SetArgs restores the saved settings, for example those under "sourcesqlserver".
    /// </summary>
    private static void ShowPanel(Panel host, DataSource provider, DirectionType direction)
    {
      // Disposing a control removes it from its parent's collection, so index 0 always holds the
      // next old panel and the host ends up empty.
      while (host.Controls.Count > 0)
      {
        host.Controls[0].Dispose();
      }

      TestConnectionUserControl panel = CreatePanel(provider, direction);
      ProviderArgs args;
      // The key is built the same way as in SettingReader.Read; with no saved entry the panel
      // keeps its designer defaults.
      if (AppContext.Settings.TryGetValue(direction.ToString().ToLower() + provider.ToString().ToLower(), out args))
      {
        // The handler is attached before the panel joins the host, so it is in place whenever Load
        // fires.
        panel.Load += delegate { panel.SetArgs(args); };
      }

      host.Controls.Add(panel);
    }

    private static TestConnectionUserControl CreatePanel(DataSource provider, DirectionType direction)
    {
      // Any provider besides SQLSERVER, ORACLE and MYSQL falls through to the SQLite panels.
      bool source = direction == DirectionType.SOURCE;
      switch (provider)
      {
        case DataSource.SQLSERVER:
          return source ? (TestConnectionUserControl) new SqlServerSourceUserControl() : new SqlServerTargetUserControl();
        case DataSource.ORACLE:
          return source ? (TestConnectionUserControl) new OracleSourceUserControl() : new OracleTargetUserControl();
        case DataSource.MYSQL:
          return source ? (TestConnectionUserControl) new MySqlSourceUserControl() : new MySqlTargetUserControl();
        default:
          return source ? (TestConnectionUserControl) new SQLiteSourceUserControl() : new SQLiteTargetUserControl();
      }
    }

    private void cbSourceProvider_SelectedIndexChanged(object sender, EventArgs e)
    {
      AppContext.Source = cbSourceProvider.SelectedIndex;
      ShowPanel(pnSource, (DataSource) cbSourceProvider.SelectedItem, DirectionType.SOURCE);
    }

    private void cbTargetProvider_SelectedIndexChanged(object sender, EventArgs e)
    {
      AppContext.Target = cbTargetProvider.SelectedIndex;
      ShowPanel(pnTarget, (DataSource) cbTargetProvider.SelectedItem, DirectionType.TARGET);
    }

    private void btnStart_Click(object sender, EventArgs e)
    {
      // ShowPanel leaves exactly one panel in each host, so it sits at index 0.
      var source = (TestConnectionUserControl) pnSource.Controls[0];
      var target = (TestConnectionUserControl) pnTarget.Controls[0];

      // The && stops at the first failing side, so the target is checked only once the source
      // passes and just one message shows.
      if (source.TestBeforeStart() && target.TestBeforeStart())
      {
        SourceArgs = source.ProviderArgs;
        TargetArgs = target.ProviderArgs;
        // Setting DialogResult closes the modal dialog; when a check fails it stays open for
        // correction.
        DialogResult = DialogResult.OK;
      }
    }

    /// <summary>
    /// Controls added to a group earlier sit in front, so the provider label and list stay above
    /// the panel that overlaps them.
    /// </summary>
    private void InitializeComponent()
    {
      this.gbSource = new GroupBox();
      this.lSourceProvider = new Label();
      this.cbSourceProvider = new ComboBox();
      this.pnSource = new Panel();
      this.gbTarget = new GroupBox();
      this.lTargetProvider = new Label();
      this.cbTargetProvider = new ComboBox();
      this.pnTarget = new Panel();
      this.btnStart = new Button();
      this.btnCancel = new Button();
      this.gbSource.SuspendLayout();
      this.gbTarget.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbSource: the provider row lies over the free band that every panel leaves at its top
      // 
      this.gbSource.Controls.Add(this.lSourceProvider);
      this.gbSource.Controls.Add(this.cbSourceProvider);
      this.gbSource.Controls.Add(this.pnSource);
      this.gbSource.Location = new Point(12, 12);
      this.gbSource.Name = "gbSource";
      this.gbSource.Size = new Size(397, 334);
      this.gbSource.TabIndex = 0;
      this.gbSource.TabStop = false;
      this.gbSource.Text = Resources.SOURCE;
      this.lSourceProvider.AutoSize = true;
      this.lSourceProvider.Location = new Point(19, 25);
      this.lSourceProvider.Name = "lSourceProvider";
      this.lSourceProvider.Text = Resources.DATASOURCE;
      this.cbSourceProvider.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbSourceProvider.Location = new Point(110, 22);
      this.cbSourceProvider.Name = "cbSourceProvider";
      this.cbSourceProvider.Size = new Size(180, 21);
      this.cbSourceProvider.TabIndex = 0;
      this.cbSourceProvider.SelectedIndexChanged += new EventHandler(this.cbSourceProvider_SelectedIndexChanged);
      this.pnSource.Location = new Point(6, 16);
      this.pnSource.Name = "pnSource";
      this.pnSource.Size = new Size(385, 312);
      this.pnSource.TabIndex = 1;
      // 
      // gbTarget
      // 
      this.gbTarget.Controls.Add(this.lTargetProvider);
      this.gbTarget.Controls.Add(this.cbTargetProvider);
      this.gbTarget.Controls.Add(this.pnTarget);
      this.gbTarget.Location = new Point(421, 12);
      this.gbTarget.Name = "gbTarget";
      this.gbTarget.Size = new Size(397, 334);
      this.gbTarget.TabIndex = 1;
      this.gbTarget.TabStop = false;
      this.gbTarget.Text = Resources.TARGET;
      this.lTargetProvider.AutoSize = true;
      this.lTargetProvider.Location = new Point(19, 25);
      this.lTargetProvider.Name = "lTargetProvider";
      this.lTargetProvider.Text = Resources.DATASOURCE;
      this.cbTargetProvider.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbTargetProvider.Location = new Point(110, 22);
      this.cbTargetProvider.Name = "cbTargetProvider";
      this.cbTargetProvider.Size = new Size(180, 21);
      this.cbTargetProvider.TabIndex = 0;
      this.cbTargetProvider.SelectedIndexChanged += new EventHandler(this.cbTargetProvider_SelectedIndexChanged);
      this.pnTarget.Location = new Point(6, 16);
      this.pnTarget.Name = "pnTarget";
      this.pnTarget.Size = new Size(385, 312);
      this.pnTarget.TabIndex = 1;
      // 
      // btnStart
      // 
      this.btnStart.Location = new Point(662, 356);
      this.btnStart.Name = "btnStart";
      this.btnStart.Size = new Size(75, 23);
      this.btnStart.TabIndex = 2;
      this.btnStart.Text = "Start";
      this.btnStart.UseVisualStyleBackColor = true;
      this.btnStart.Click += new EventHandler(this.btnStart_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point(743, 356);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size(75, 23);
      this.btnCancel.TabIndex = 3;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // DCWizard
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new Size(830, 391);
      this.Controls.Add(this.gbSource);
      this.Controls.Add(this.gbTarget);
      this.Controls.Add(this.btnStart);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.Icon = Resources.data_time;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DCWizard";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = Resources.SETTING_WIZARD;
      this.gbSource.ResumeLayout(false);
      this.gbSource.PerformLayout();
      this.gbTarget.ResumeLayout(false);
      this.gbTarget.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
