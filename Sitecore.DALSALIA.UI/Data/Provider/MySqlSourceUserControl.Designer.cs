namespace Sitecore.DALSALIA.Data.Provider
{
    partial class MySqlSourceUserControl
    {
        private System.ComponentModel.IContainer components;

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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbSourceServer = new System.Windows.Forms.TextBox();
            this.cbSourceDatabase = new System.Windows.Forms.ComboBox();
            this.btnSourceRefresh = new System.Windows.Forms.Button();
            this.btnSourceTest = new System.Windows.Forms.Button();
            this.lSourceDatabase = new System.Windows.Forms.Label();
            this.tbSourcePassword = new System.Windows.Forms.TextBox();
            this.lbSourcePassword = new System.Windows.Forms.Label();
            this.tbSourceLogin = new System.Windows.Forms.TextBox();
            this.lSourceLogin = new System.Windows.Forms.Label();
            this.lSourceServer = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbSourceServer);
            this.groupBox1.Controls.Add(this.cbSourceDatabase);
            this.groupBox1.Controls.Add(this.btnSourceRefresh);
            this.groupBox1.Controls.Add(this.btnSourceTest);
            this.groupBox1.Controls.Add(this.lSourceDatabase);
            this.groupBox1.Controls.Add(this.tbSourcePassword);
            this.groupBox1.Controls.Add(this.lbSourcePassword);
            this.groupBox1.Controls.Add(this.tbSourceLogin);
            this.groupBox1.Controls.Add(this.lSourceLogin);
            this.groupBox1.Controls.Add(this.lSourceServer);
            this.groupBox1.Location = new System.Drawing.Point(13, 34);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 200);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server";
            // 
            // tbSourceServer
            // 
            this.tbSourceServer.Location = new System.Drawing.Point(90, 25);
            this.tbSourceServer.Name = "tbSourceServer";
            this.tbSourceServer.Size = new System.Drawing.Size(238, 20);
            this.tbSourceServer.TabIndex = 1;
            this.tbSourceServer.Text = "localhost";
            // 
            // cbSourceDatabase
            // 
            this.cbSourceDatabase.FormattingEnabled = true;
            this.cbSourceDatabase.Location = new System.Drawing.Point(90, 160);
            this.cbSourceDatabase.Name = "cbSourceDatabase";
            this.cbSourceDatabase.Size = new System.Drawing.Size(152, 21);
            this.cbSourceDatabase.TabIndex = 8;
            // 
            // btnSourceRefresh
            // 
            this.btnSourceRefresh.Location = new System.Drawing.Point(253, 158);
            this.btnSourceRefresh.Name = "btnSourceRefresh";
            this.btnSourceRefresh.Size = new System.Drawing.Size(75, 23);
            this.btnSourceRefresh.TabIndex = 9;
            this.btnSourceRefresh.Text = "Refresh";
            this.btnSourceRefresh.UseVisualStyleBackColor = true;
            this.btnSourceRefresh.Click += new System.EventHandler(this.btnSourceRefresh_Click);
            // 
            // btnSourceTest
            // 
            this.btnSourceTest.Location = new System.Drawing.Point(222, 111);
            this.btnSourceTest.Name = "btnSourceTest";
            this.btnSourceTest.Size = new System.Drawing.Size(106, 23);
            this.btnSourceTest.TabIndex = 6;
            this.btnSourceTest.Text = "Test Connection";
            this.btnSourceTest.UseVisualStyleBackColor = true;
            this.btnSourceTest.Click += new System.EventHandler(this.btnSourceTest_Click);
            // 
            // lSourceDatabase
            // 
            this.lSourceDatabase.AutoSize = true;
            this.lSourceDatabase.Location = new System.Drawing.Point(11, 163);
            this.lSourceDatabase.Name = "lSourceDatabase";
            this.lSourceDatabase.Size = new System.Drawing.Size(53, 13);
            this.lSourceDatabase.TabIndex = 7;
            this.lSourceDatabase.Text = "Database";
            // 
            // tbSourcePassword
            // 
            this.tbSourcePassword.Location = new System.Drawing.Point(90, 80);
            this.tbSourcePassword.Name = "tbSourcePassword";
            this.tbSourcePassword.PasswordChar = '*';
            this.tbSourcePassword.Size = new System.Drawing.Size(238, 20);
            this.tbSourcePassword.TabIndex = 5;
            this.tbSourcePassword.Text = "Password";
            // 
            // lbSourcePassword
            // 
            this.lbSourcePassword.AutoSize = true;
            this.lbSourcePassword.Location = new System.Drawing.Point(11, 83);
            this.lbSourcePassword.Name = "lbSourcePassword";
            this.lbSourcePassword.Size = new System.Drawing.Size(53, 13);
            this.lbSourcePassword.TabIndex = 4;
            this.lbSourcePassword.Text = "Password";
            // 
            // tbSourceLogin
            // 
            this.tbSourceLogin.Location = new System.Drawing.Point(90, 54);
            this.tbSourceLogin.Name = "tbSourceLogin";
            this.tbSourceLogin.Size = new System.Drawing.Size(238, 20);
            this.tbSourceLogin.TabIndex = 3;
            this.tbSourceLogin.Text = "root";
            // 
            // lSourceLogin
            // 
            this.lSourceLogin.AutoSize = true;
            this.lSourceLogin.Location = new System.Drawing.Point(11, 57);
            this.lSourceLogin.Name = "lSourceLogin";
            this.lSourceLogin.Size = new System.Drawing.Size(33, 13);
            this.lSourceLogin.TabIndex = 2;
            this.lSourceLogin.Text = "Login";
            // 
            // lSourceServer
            // 
            this.lSourceServer.AutoSize = true;
            this.lSourceServer.Location = new System.Drawing.Point(11, 28);
            this.lSourceServer.Name = "lSourceServer";
            this.lSourceServer.Size = new System.Drawing.Size(38, 13);
            this.lSourceServer.TabIndex = 0;
            this.lSourceServer.Text = "Server";
            // 
            // MySqlSourceUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "MySqlSourceUserControl";
            this.Size = new System.Drawing.Size(381, 237);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnSourceTest;
        private System.Windows.Forms.Label lSourceDatabase;
        private System.Windows.Forms.TextBox tbSourcePassword;
        private System.Windows.Forms.Label lbSourcePassword;
        private System.Windows.Forms.TextBox tbSourceLogin;
        private System.Windows.Forms.Label lSourceLogin;
        private System.Windows.Forms.Label lSourceServer;
        private System.Windows.Forms.ComboBox cbSourceDatabase;
        private System.Windows.Forms.Button btnSourceRefresh;
        private System.Windows.Forms.TextBox tbSourceServer;
    }
}
