namespace Sitecore.DALSALIA.Data.Provider
{
  partial class SqlServerTargetUserControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.sbSourceServer = new System.Windows.Forms.GroupBox();
      this.tbTargetServer = new System.Windows.Forms.TextBox();
      this.btTargetTestConnection = new System.Windows.Forms.Button();
      this.tbTargetPassword = new System.Windows.Forms.TextBox();
      this.lTargetPassword = new System.Windows.Forms.Label();
      this.tbTargetLogin = new System.Windows.Forms.TextBox();
      this.lTargetLogin = new System.Windows.Forms.Label();
      this.cbTargetAuthentication = new System.Windows.Forms.ComboBox();
      this.lTargetAuthentication = new System.Windows.Forms.Label();
      this.lTargetServer = new System.Windows.Forms.Label();
      this.gbSourceDatabase = new System.Windows.Forms.GroupBox();
      this.cbDelete = new System.Windows.Forms.CheckBox();
      this.tbTargetDatabase = new System.Windows.Forms.TextBox();
      this.lbTargetDatabase = new System.Windows.Forms.Label();
      this.sbSourceServer.SuspendLayout();
      this.gbSourceDatabase.SuspendLayout();
      this.SuspendLayout();
      // 
      // sbSourceServer
      // 
      this.sbSourceServer.Controls.Add(this.tbTargetServer);
      this.sbSourceServer.Controls.Add(this.btTargetTestConnection);
      this.sbSourceServer.Controls.Add(this.tbTargetPassword);
      this.sbSourceServer.Controls.Add(this.lTargetPassword);
      this.sbSourceServer.Controls.Add(this.tbTargetLogin);
      this.sbSourceServer.Controls.Add(this.lTargetLogin);
      this.sbSourceServer.Controls.Add(this.cbTargetAuthentication);
      this.sbSourceServer.Controls.Add(this.lTargetAuthentication);
      this.sbSourceServer.Controls.Add(this.lTargetServer);
      this.sbSourceServer.Location = new System.Drawing.Point(13, 34);
      this.sbSourceServer.Name = "sbSourceServer";
      this.sbSourceServer.Size = new System.Drawing.Size(342, 176);
      this.sbSourceServer.TabIndex = 0;
      this.sbSourceServer.TabStop = false;
      this.sbSourceServer.Text = "Server";
      // 
      // tbTargetServer
      // 
      this.tbTargetServer.Location = new System.Drawing.Point(104, 27);
      this.tbTargetServer.Name = "tbTargetServer";
      this.tbTargetServer.Size = new System.Drawing.Size(225, 20);
      this.tbTargetServer.TabIndex = 1;
      this.tbTargetServer.Text = ".\\SQLEXPRESS";
      // 
      // btTargetTestConnection
      // 
      this.btTargetTestConnection.Location = new System.Drawing.Point(223, 144);
      this.btTargetTestConnection.Name = "btTargetTestConnection";
      this.btTargetTestConnection.Size = new System.Drawing.Size(106, 23);
      this.btTargetTestConnection.TabIndex = 8;
      this.btTargetTestConnection.Text = "Test Connection";
      this.btTargetTestConnection.UseVisualStyleBackColor = true;
      this.btTargetTestConnection.Click += new System.EventHandler(this.btTargetTestConnection_Click);
      // 
      // tbTargetPassword
      // 
      this.tbTargetPassword.Location = new System.Drawing.Point(104, 115);
      this.tbTargetPassword.Name = "tbTargetPassword";
      this.tbTargetPassword.PasswordChar = '*';
      this.tbTargetPassword.Size = new System.Drawing.Size(225, 20);
      this.tbTargetPassword.TabIndex = 7;
      this.tbTargetPassword.Text = "Password";
      // 
      // lTargetPassword
      // 
      this.lTargetPassword.AutoSize = true;
      this.lTargetPassword.Location = new System.Drawing.Point(27, 118);
      this.lTargetPassword.Name = "lTargetPassword";
      this.lTargetPassword.Size = new System.Drawing.Size(53, 13);
      this.lTargetPassword.TabIndex = 6;
      this.lTargetPassword.Text = "Password";
      // 
      // tbTargetLogin
      // 
      this.tbTargetLogin.Location = new System.Drawing.Point(104, 88);
      this.tbTargetLogin.Name = "tbTargetLogin";
      this.tbTargetLogin.Size = new System.Drawing.Size(225, 20);
      this.tbTargetLogin.TabIndex = 5;
      this.tbTargetLogin.Text = "user";
      // 
      // lTargetLogin
      // 
      this.lTargetLogin.AutoSize = true;
      this.lTargetLogin.Location = new System.Drawing.Point(27, 91);
      this.lTargetLogin.Name = "lTargetLogin";
      this.lTargetLogin.Size = new System.Drawing.Size(33, 13);
      this.lTargetLogin.TabIndex = 4;
      this.lTargetLogin.Text = "Login";
      // 
      // cbTargetAuthentication
      // 
      this.cbTargetAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbTargetAuthentication.FormattingEnabled = true;
      this.cbTargetAuthentication.Items.AddRange(new object[] {
            "Sql Server Authentication",
            "Windows Authentication"});
      this.cbTargetAuthentication.Location = new System.Drawing.Point(104, 53);
      this.cbTargetAuthentication.Name = "cbTargetAuthentication";
      this.cbTargetAuthentication.Size = new System.Drawing.Size(225, 21);
      this.cbTargetAuthentication.TabIndex = 3;
      this.cbTargetAuthentication.SelectedIndexChanged += new System.EventHandler(this.cbTargetAuthentication_SelectedIndexChanged);
      // 
      // lTargetAuthentication
      // 
      this.lTargetAuthentication.AutoSize = true;
      this.lTargetAuthentication.Location = new System.Drawing.Point(7, 56);
      this.lTargetAuthentication.Name = "lTargetAuthentication";
      this.lTargetAuthentication.Size = new System.Drawing.Size(75, 13);
      this.lTargetAuthentication.TabIndex = 2;
      this.lTargetAuthentication.Text = "Authentication";
      // 
      // lTargetServer
      // 
      this.lTargetServer.AutoSize = true;
      this.lTargetServer.Location = new System.Drawing.Point(7, 30);
      this.lTargetServer.Name = "lTargetServer";
      this.lTargetServer.Size = new System.Drawing.Size(38, 13);
      this.lTargetServer.TabIndex = 0;
      this.lTargetServer.Text = "Server";
      // 
      // gbSourceDatabase
      // 
      this.gbSourceDatabase.Controls.Add(this.cbDelete);
      this.gbSourceDatabase.Controls.Add(this.tbTargetDatabase);
      this.gbSourceDatabase.Controls.Add(this.lbTargetDatabase);
      this.gbSourceDatabase.Location = new System.Drawing.Point(11, 216);
      this.gbSourceDatabase.Name = "gbSourceDatabase";
      this.gbSourceDatabase.Size = new System.Drawing.Size(344, 82);
      this.gbSourceDatabase.TabIndex = 1;
      this.gbSourceDatabase.TabStop = false;
      this.gbSourceDatabase.Text = "Database";
      // 
      // cbDelete
      // 
      this.cbDelete.AutoSize = true;
      this.cbDelete.Checked = true;
      this.cbDelete.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cbDelete.Location = new System.Drawing.Point(12, 49);
      this.cbDelete.Name = "cbDelete";
      this.cbDelete.Size = new System.Drawing.Size(174, 17);
      this.cbDelete.TabIndex = 2;
      this.cbDelete.Text = "Overwrite the existing database";
      this.cbDelete.UseVisualStyleBackColor = true;
      this.cbDelete.Visible = false;
      // 
      // tbTargetDatabase
      // 
      this.tbTargetDatabase.Location = new System.Drawing.Point(106, 23);
      this.tbTargetDatabase.Name = "tbTargetDatabase";
      this.tbTargetDatabase.Size = new System.Drawing.Size(225, 20);
      this.tbTargetDatabase.TabIndex = 1;
      this.tbTargetDatabase.Text = "sitecore";
      // 
      // lbTargetDatabase
      // 
      this.lbTargetDatabase.AutoSize = true;
      this.lbTargetDatabase.Location = new System.Drawing.Point(9, 26);
      this.lbTargetDatabase.Name = "lbTargetDatabase";
      this.lbTargetDatabase.Size = new System.Drawing.Size(53, 13);
      this.lbTargetDatabase.TabIndex = 0;
      this.lbTargetDatabase.Text = "Database";
      // 
      // SqlServerTargetUserControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.gbSourceDatabase);
      this.Controls.Add(this.sbSourceServer);
      this.Name = "SqlServerTargetUserControl";
      this.Size = new System.Drawing.Size(367, 308);
      this.Load += new System.EventHandler(this.SqlServerTargetUserControl_Load);
      this.sbSourceServer.ResumeLayout(false);
      this.sbSourceServer.PerformLayout();
      this.gbSourceDatabase.ResumeLayout(false);
      this.gbSourceDatabase.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.GroupBox sbSourceServer;
    private System.Windows.Forms.TextBox tbTargetServer;
    private System.Windows.Forms.Button btTargetTestConnection;
    private System.Windows.Forms.TextBox tbTargetPassword;
    private System.Windows.Forms.Label lTargetPassword;
    private System.Windows.Forms.TextBox tbTargetLogin;
    private System.Windows.Forms.Label lTargetLogin;
    private System.Windows.Forms.ComboBox cbTargetAuthentication;
    private System.Windows.Forms.Label lTargetAuthentication;
    private System.Windows.Forms.Label lTargetServer;
    private System.Windows.Forms.GroupBox gbSourceDatabase;
    private System.Windows.Forms.TextBox tbTargetDatabase;
    private System.Windows.Forms.Label lbTargetDatabase;
    private System.Windows.Forms.CheckBox cbDelete;
  }
}
