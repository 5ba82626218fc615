/*
 * A Windows Forms window that takes source and destination database settings from two DBInfo
 * panels, plus a user name and password for the destination. Clicking Transfer checks that both
 * panels supply a Migration and that a user name was typed. It then builds a Migrator from the two
 * Migration values and creates the destination schema. Only if that succeeds does it move the
 * data, passing the checkbox state, and create the user. A completion message appears only when
 * the migrator reports no errors.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using MySqlTransferCore;


namespace MySqlTransferTool
{
  public class MySqlDataTransferTool : System.Windows.Forms.Form
  {
    internal System.Windows.Forms.Panel BottomPanel;
		internal MySqlTransferCore.DBInfo SourceDbInfo;
		internal MySqlTransferCore.DBInfo DestinationDbInfo;
		internal System.Windows.Forms.Splitter PanelSplitter;
		internal System.Windows.Forms.Button MigrateButton;
    internal System.Windows.Forms.GroupBox LoginGroupBox;
    internal System.Windows.Forms.Label UserNameLabel;
    internal System.Windows.Forms.Label PasswordLabel;
    internal System.Windows.Forms.TextBox UserNameTextBox;
    internal System.Windows.Forms.TextBox PasswordTextBox;
    internal System.Windows.Forms.CheckBox MoveDataCheckBox;
		internal System.ComponentModel.Container Components = null;

		public MySqlDataTransferTool()
    {
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
    {
			// InitializeComponent never assigns Components, so this null check keeps disposal from
			// throwing.
			if( disposing && Components != null )
				Components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		internal void InitializeComponent()
    {
      this.SourceDbInfo = new MySqlTransferCore.DBInfo();
      this.DestinationDbInfo = new MySqlTransferCore.DBInfo();
      this.MigrateButton = new System.Windows.Forms.Button();
      this.BottomPanel = new System.Windows.Forms.Panel();
      this.PanelSplitter = new System.Windows.Forms.Splitter();
      this.LoginGroupBox = new System.Windows.Forms.GroupBox();
      this.UserNameTextBox = new System.Windows.Forms.TextBox();
      this.UserNameLabel = new System.Windows.Forms.Label();
      this.PasswordTextBox = new System.Windows.Forms.TextBox();
      this.PasswordLabel = new System.Windows.Forms.Label();
      this.MoveDataCheckBox = new System.Windows.Forms.CheckBox();
      this.BottomPanel.SuspendLayout();
      this.LoginGroupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // SourceDbInfo
      // 
      this.SourceDbInfo.Caption = "CmsDataApp";
      this.SourceDbInfo.Dock = System.Windows.Forms.DockStyle.Left;
      this.SourceDbInfo.Location = new System.Drawing.Point(0, 0);
      this.SourceDbInfo.Name = "dbSource";
      this.SourceDbInfo.Password = "";
      this.SourceDbInfo.Prefix = "";
      this.SourceDbInfo.Size = new System.Drawing.Size(296, 197);
      this.SourceDbInfo.TabIndex = 0;
      this.SourceDbInfo.UserName = "";
      // 
      // DestinationDbInfo
      // 
      this.DestinationDbInfo.Caption = "SitecoreCm_Core";
      this.DestinationDbInfo.Dock = System.Windows.Forms.DockStyle.Right;
      this.DestinationDbInfo.Location = new System.Drawing.Point(301, 0);
      this.DestinationDbInfo.Name = "dbInfoDestination";
      this.DestinationDbInfo.Password = "";
      this.DestinationDbInfo.Prefix = "";
      this.DestinationDbInfo.Size = new System.Drawing.Size(299, 197);
      this.DestinationDbInfo.TabIndex = 1;
      this.DestinationDbInfo.UserName = "";
      // 
      // MigrateButton
      // 
      this.MigrateButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.MigrateButton.Location = new System.Drawing.Point(504, 8);
      this.MigrateButton.Name = "btnTransfer";
      this.MigrateButton.TabIndex = 3;
      this.MigrateButton.Text = "Transfer";
      this.MigrateButton.Click += new System.EventHandler(this.OnMigrateClick);
      // 
      // BottomPanel
      // 
      this.BottomPanel.Controls.Add(this.MoveDataCheckBox);
      this.BottomPanel.Controls.Add(this.MigrateButton);
      this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.BottomPanel.Location = new System.Drawing.Point(0, 253);
      this.BottomPanel.Name = "panel2";
      this.BottomPanel.Size = new System.Drawing.Size(600, 40);
      this.BottomPanel.TabIndex = 5;
      // 
      // PanelSplitter
      // 
      this.PanelSplitter.Location = new System.Drawing.Point(296, 0);
      this.PanelSplitter.Name = "splitter1";
      this.PanelSplitter.Size = new System.Drawing.Size(5, 197);
      this.PanelSplitter.TabIndex = 6;
      this.PanelSplitter.TabStop = false;
      // 
      // LoginGroupBox
      // 
      this.LoginGroupBox.Controls.Add(this.UserNameTextBox);
      this.LoginGroupBox.Controls.Add(this.UserNameLabel);
      this.LoginGroupBox.Controls.Add(this.PasswordTextBox);
      this.LoginGroupBox.Controls.Add(this.PasswordLabel);
      this.LoginGroupBox.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.LoginGroupBox.Location = new System.Drawing.Point(0, 197);
      this.LoginGroupBox.Name = "groupBox1";
      this.LoginGroupBox.Size = new System.Drawing.Size(600, 56);
      this.LoginGroupBox.TabIndex = 4;
      this.LoginGroupBox.TabStop = false;
      this.LoginGroupBox.Text = "Destination database user credentials";
      // 
      // UserNameTextBox
      // 
      this.UserNameTextBox.Location = new System.Drawing.Point(96, 24);
      this.UserNameTextBox.Name = "txtUserName";
      this.UserNameTextBox.Size = new System.Drawing.Size(160, 20);
      this.UserNameTextBox.TabIndex = 1;
      this.UserNameTextBox.Text = "";
      // 
      // UserNameLabel
      // 
      this.UserNameLabel.Location = new System.Drawing.Point(16, 24);
      this.UserNameLabel.Name = "lblUserName";
      this.UserNameLabel.Size = new System.Drawing.Size(100, 16);
      this.UserNameLabel.TabIndex = 0;
      this.UserNameLabel.Text = "User name:";
      // 
      // PasswordTextBox
      // 
      this.PasswordTextBox.Location = new System.Drawing.Point(384, 24);
      this.PasswordTextBox.Name = "txtPassword";
      this.PasswordTextBox.PasswordChar = '*';
      this.PasswordTextBox.Size = new System.Drawing.Size(160, 20);
      this.PasswordTextBox.TabIndex = 1;
      this.PasswordTextBox.Text = "";
      // 
      // PasswordLabel
      // 
      this.PasswordLabel.Location = new System.Drawing.Point(312, 24);
      this.PasswordLabel.Name = "lblPassword";
      this.PasswordLabel.Size = new System.Drawing.Size(100, 16);
      this.PasswordLabel.TabIndex = 0;
      this.PasswordLabel.Text = "Password:";
      // 
      // MoveDataCheckBox
      // 
      this.MoveDataCheckBox.Location = new System.Drawing.Point(408, 8);
      this.MoveDataCheckBox.Name = "chkRebuildTables";
      this.MoveDataCheckBox.Size = new System.Drawing.Size(88, 24);
      this.MoveDataCheckBox.TabIndex = 4;
      this.MoveDataCheckBox.Text = "Rebuild tables";
      // 
      // MySqlDataTransferTool
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(600, 293);
      this.Controls.Add(this.DestinationDbInfo);
      this.Controls.Add(this.PanelSplitter);
      this.Controls.Add(this.SourceDbInfo);
      this.Controls.Add(this.LoginGroupBox);
      this.Controls.Add(this.BottomPanel);
      this.MaximizeBox = false;
      this.Name = "MySqlDataTransfer";
      this.Text = "MySql Data Transfer";
      this.BottomPanel.ResumeLayout(false);
      this.LoginGroupBox.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		internal static void Main() 
		{      
			Application.Run(new MySqlDataTransferTool());
		}

    /// <summary>
    /// A panel without a Migration fails silently, while a missing user name shows a message; an
    /// empty password is accepted.
    /// </summary>
    internal bool ValidateInputs()
    {
      if( SourceDbInfo.Migration == null || DestinationDbInfo.Migration == null)
        return false;

      if(UserNameTextBox.Text == String.Empty)
      {
        MessageBox.Show("Please, enter destination database user name!","MySql Data Transfer");
        return false;
      }

      return true;
    }

    internal void OnMigrateClick(object sender, EventArgs e)
    {
			if(!ValidateInputs())
				return;

			Migrator migrator = new Migrator();
			migrator.SourceServer = SourceDbInfo.Migration;
			migrator.DestinationServer = DestinationDbInfo.Migration;


			// When schema creation returns false, the data move and user creation are skipped, but
			// the HasErrors check below still runs.
			if(migrator.CreateDestinationDBSchema())
			{
				migrator.MoveData(MoveDataCheckBox.Checked );
				migrator.CreateSitecoreUser(UserNameTextBox.Text, PasswordTextBox.Text);
			}

			if(!migrator.HasErrors)
				MessageBox.Show("Data transfer completed!","MySql Data Transfer");
    }
  }
}
