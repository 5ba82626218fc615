namespace Sitecore.DALSALIA.Data.Provider
{
  partial class SqlServerSourceUserControl
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.gbSourceDatabase = new System.Windows.Forms.GroupBox();
      this.cbSourceDatabase = new System.Windows.Forms.ComboBox();
      this.btnSourceBrowse = new System.Windows.Forms.Button();
      this.cbSourceLocation = new System.Windows.Forms.ComboBox();
      this.tbSourceFile = new System.Windows.Forms.TextBox();
      this.lSourceFile = new System.Windows.Forms.Label();
      this.lSourceLocation = new System.Windows.Forms.Label();
      this.sbSourceServer = new System.Windows.Forms.GroupBox();
      this.tbSourceServer = new System.Windows.Forms.TextBox();
      this.btSourceTestConnection = new System.Windows.Forms.Button();
      this.tbSourcePassword = new System.Windows.Forms.TextBox();
      this.lSourcePassword = new System.Windows.Forms.Label();
      this.tbSourceLogin = new System.Windows.Forms.TextBox();
      this.lSourceLogin = new System.Windows.Forms.Label();
      this.cbSourceAuthentication = new System.Windows.Forms.ComboBox();
      this.lSourceAuthentication = new System.Windows.Forms.Label();
      this.lSourceServer = new System.Windows.Forms.Label();
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.gbSourceDatabase.SuspendLayout();
      this.sbSourceServer.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbSourceDatabase
      // 
      this.gbSourceDatabase.Controls.Add(this.cbSourceDatabase);
      this.gbSourceDatabase.Controls.Add(this.btnSourceBrowse);
      this.gbSourceDatabase.Controls.Add(this.cbSourceLocation);
      this.gbSourceDatabase.Controls.Add(this.tbSourceFile);
      this.gbSourceDatabase.Controls.Add(this.lSourceFile);
      this.gbSourceDatabase.Controls.Add(this.lSourceLocation);
      this.gbSourceDatabase.Location = new System.Drawing.Point(11, 216);
      this.gbSourceDatabase.Name = "gbSourceDatabase";
      this.gbSourceDatabase.Size = new System.Drawing.Size(344, 86);
      this.gbSourceDatabase.TabIndex = 1;
      this.gbSourceDatabase.TabStop = false;
      this.gbSourceDatabase.Text = "Database";
      // 
      // cbSourceDatabase
      // 
      this.cbSourceDatabase.FormattingEnabled = true;
      this.cbSourceDatabase.Location = new System.Drawing.Point(104, 48);
      this.cbSourceDatabase.Name = "cbSourceDatabase";
      this.cbSourceDatabase.Size = new System.Drawing.Size(146, 21);
      this.cbSourceDatabase.TabIndex = 3;
      // 
      // btnSourceBrowse
      // 
      this.btnSourceBrowse.Location = new System.Drawing.Point(256, 46);
      this.btnSourceBrowse.Name = "btnSourceBrowse";
      this.btnSourceBrowse.Size = new System.Drawing.Size(75, 23);
      this.btnSourceBrowse.TabIndex = 4;
      this.btnSourceBrowse.Text = "Browse ...";
      this.btnSourceBrowse.UseVisualStyleBackColor = true;
      this.btnSourceBrowse.Click += new System.EventHandler(this.btnSourceBrowse_Click);
      // 
      // cbSourceLocation
      // 
      this.cbSourceLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbSourceLocation.FormattingEnabled = true;
      this.cbSourceLocation.Items.AddRange(new object[] {
            "Deployed Database",
            "File on the Disk"});
      this.cbSourceLocation.Location = new System.Drawing.Point(104, 22);
      this.cbSourceLocation.Name = "cbSourceLocation";
      this.cbSourceLocation.Size = new System.Drawing.Size(227, 21);
      this.cbSourceLocation.TabIndex = 1;
      this.cbSourceLocation.SelectedIndexChanged += new System.EventHandler(this.cbSourceLocation_SelectedIndexChanged);
      // 
      // tbSourceFile
      // 
      this.tbSourceFile.Location = new System.Drawing.Point(104, 48);
      this.tbSourceFile.Name = "tbSourceFile";
      this.tbSourceFile.Size = new System.Drawing.Size(146, 20);
      this.tbSourceFile.TabIndex = 7;
      this.tbSourceFile.Text = "C:\\sitecore_core.mdf";
      // 
      // lSourceFile
      // 
      this.lSourceFile.AutoSize = true;
      this.lSourceFile.Location = new System.Drawing.Point(11, 52);
      this.lSourceFile.Name = "lSourceFile";
      this.lSourceFile.Size = new System.Drawing.Size(23, 13);
      this.lSourceFile.TabIndex = 2;
      this.lSourceFile.Text = "File";
      // 
      // lSourceLocation
      // 
      this.lSourceLocation.AutoSize = true;
      this.lSourceLocation.Location = new System.Drawing.Point(11, 25);
      this.lSourceLocation.Name = "lSourceLocation";
      this.lSourceLocation.Size = new System.Drawing.Size(48, 13);
      this.lSourceLocation.TabIndex = 0;
      this.lSourceLocation.Text = "Location";
      // 
      // sbSourceServer
      // 
      this.sbSourceServer.Controls.Add(this.tbSourceServer);
      this.sbSourceServer.Controls.Add(this.btSourceTestConnection);
      this.sbSourceServer.Controls.Add(this.tbSourcePassword);
      this.sbSourceServer.Controls.Add(this.lSourcePassword);
      this.sbSourceServer.Controls.Add(this.tbSourceLogin);
      this.sbSourceServer.Controls.Add(this.lSourceLogin);
      this.sbSourceServer.Controls.Add(this.cbSourceAuthentication);
      this.sbSourceServer.Controls.Add(this.lSourceAuthentication);
      this.sbSourceServer.Controls.Add(this.lSourceServer);
      this.sbSourceServer.Location = new System.Drawing.Point(13, 34);
      this.sbSourceServer.Name = "sbSourceServer";
      this.sbSourceServer.Size = new System.Drawing.Size(342, 176);
      this.sbSourceServer.TabIndex = 0;
      this.sbSourceServer.TabStop = false;
      this.sbSourceServer.Text = "Server";
      // 
      // tbSourceServer
      // 
      this.tbSourceServer.Location = new System.Drawing.Point(104, 27);
      this.tbSourceServer.Name = "tbSourceServer";
      this.tbSourceServer.Size = new System.Drawing.Size(225, 20);
      this.tbSourceServer.TabIndex = 1;
      this.tbSourceServer.Text = ".\\SQLEXPRESS";
      // 
      // btSourceTestConnection
      // 
      this.btSourceTestConnection.Location = new System.Drawing.Point(223, 143);
      this.btSourceTestConnection.Name = "btSourceTestConnection";
      this.btSourceTestConnection.Size = new System.Drawing.Size(106, 23);
      this.btSourceTestConnection.TabIndex = 8;
      this.btSourceTestConnection.Text = "Test Connection";
      this.btSourceTestConnection.UseVisualStyleBackColor = true;
      this.btSourceTestConnection.Click += new System.EventHandler(this.btSourceTestConnection_Click);
      // 
      // tbSourcePassword
      // 
      this.tbSourcePassword.Location = new System.Drawing.Point(104, 115);
      this.tbSourcePassword.Name = "tbSourcePassword";
      this.tbSourcePassword.PasswordChar = '*';
      this.tbSourcePassword.Size = new System.Drawing.Size(225, 20);
      this.tbSourcePassword.TabIndex = 7;
      this.tbSourcePassword.Text = "Password";
      // 
      // lSourcePassword
      // 
      this.lSourcePassword.AutoSize = true;
      this.lSourcePassword.Location = new System.Drawing.Point(26, 118);
      this.lSourcePassword.Name = "lSourcePassword";
      this.lSourcePassword.Size = new System.Drawing.Size(53, 13);
      this.lSourcePassword.TabIndex = 6;
      this.lSourcePassword.Text = "Password";
      // 
      // tbSourceLogin
      // 
      this.tbSourceLogin.Location = new System.Drawing.Point(104, 88);
      this.tbSourceLogin.Name = "tbSourceLogin";
      this.tbSourceLogin.Size = new System.Drawing.Size(225, 20);
      this.tbSourceLogin.TabIndex = 5;
      this.tbSourceLogin.Text = "user";
      // 
      // lSourceLogin
      // 
      this.lSourceLogin.AutoSize = true;
      this.lSourceLogin.Location = new System.Drawing.Point(26, 91);
      this.lSourceLogin.Name = "lSourceLogin";
      this.lSourceLogin.Size = new System.Drawing.Size(33, 13);
      this.lSourceLogin.TabIndex = 4;
      this.lSourceLogin.Text = "Login";
      // 
      // cbSourceAuthentication
      // 
      this.cbSourceAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbSourceAuthentication.FormattingEnabled = true;
      this.cbSourceAuthentication.Items.AddRange(new object[] {
            "Sql Server Authentication",
            "Windows Authentication"});
      this.cbSourceAuthentication.Location = new System.Drawing.Point(104, 53);
      this.cbSourceAuthentication.Name = "cbSourceAuthentication";
      this.cbSourceAuthentication.Size = new System.Drawing.Size(225, 21);
      this.cbSourceAuthentication.TabIndex = 3;
      this.cbSourceAuthentication.SelectedIndexChanged += new System.EventHandler(this.cbSourceAuthentication_SelectedIndexChanged);
      // 
      // lSourceAuthentication
      // 
      this.lSourceAuthentication.AutoSize = true;
      this.lSourceAuthentication.Location = new System.Drawing.Point(9, 56);
      this.lSourceAuthentication.Name = "lSourceAuthentication";
      this.lSourceAuthentication.Size = new System.Drawing.Size(75, 13);
      this.lSourceAuthentication.TabIndex = 2;
      this.lSourceAuthentication.Text = "Authentication";
      // 
      // lSourceServer
      // 
      this.lSourceServer.AutoSize = true;
      this.lSourceServer.Location = new System.Drawing.Point(9, 30);
      this.lSourceServer.Name = "lSourceServer";
      this.lSourceServer.Size = new System.Drawing.Size(38, 13);
      this.lSourceServer.TabIndex = 0;
      this.lSourceServer.Text = "Server";
      // 
      // openFileDialog
      // 
      this.openFileDialog.DefaultExt = "*.mdf";
      this.openFileDialog.Filter = "SQL database file|*.mdf";
      this.openFileDialog.FilterIndex = 0;
      // 
      // SqlServerSourceUserControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.gbSourceDatabase);
      this.Controls.Add(this.sbSourceServer);
      this.Name = "SqlServerSourceUserControl";
      this.Size = new System.Drawing.Size(367, 309);
      this.Load += new System.EventHandler(this.SqlServerSourceUserControl_Load);
      this.gbSourceDatabase.ResumeLayout(false);
      this.gbSourceDatabase.PerformLayout();
      this.sbSourceServer.ResumeLayout(false);
      this.sbSourceServer.PerformLayout();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.GroupBox gbSourceDatabase;
    private System.Windows.Forms.Button btnSourceBrowse;
    private System.Windows.Forms.ComboBox cbSourceLocation;
    private System.Windows.Forms.TextBox tbSourceFile;
    private System.Windows.Forms.Label lSourceFile;
    private System.Windows.Forms.Label lSourceLocation;
    private System.Windows.Forms.GroupBox sbSourceServer;
    private System.Windows.Forms.Button btSourceTestConnection;
    private System.Windows.Forms.TextBox tbSourcePassword;
    private System.Windows.Forms.Label lSourcePassword;
    private System.Windows.Forms.TextBox tbSourceLogin;
    private System.Windows.Forms.Label lSourceLogin;
    private System.Windows.Forms.ComboBox cbSourceAuthentication;
    private System.Windows.Forms.Label lSourceAuthentication;
    private System.Windows.Forms.Label lSourceServer;
    private System.Windows.Forms.ComboBox cbSourceDatabase;
    private System.Windows.Forms.TextBox tbSourceServer;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
  }
}
