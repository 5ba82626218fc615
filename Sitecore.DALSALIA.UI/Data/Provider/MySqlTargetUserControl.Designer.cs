namespace Sitecore.DALSALIA.Data.Provider
{
    partial class MySqlTargetUserControl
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
            this.tbTargetServer = new System.Windows.Forms.TextBox();
            this.btnTargetTest = new System.Windows.Forms.Button();
            this.tbTargetPassword = new System.Windows.Forms.TextBox();
            this.lbTargetPassword = new System.Windows.Forms.Label();
            this.tbTargetLogin = new System.Windows.Forms.TextBox();
            this.lTargetLogin = new System.Windows.Forms.Label();
            this.lTargetServer = new System.Windows.Forms.Label();
            this.tbTargetDatabase = new System.Windows.Forms.TextBox();
            this.lTargetDatabase = new System.Windows.Forms.Label();
            this.cbDelete = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbTargetServer);
            this.groupBox1.Controls.Add(this.btnTargetTest);
            this.groupBox1.Controls.Add(this.tbTargetPassword);
            this.groupBox1.Controls.Add(this.lbTargetPassword);
            this.groupBox1.Controls.Add(this.tbTargetLogin);
            this.groupBox1.Controls.Add(this.lTargetLogin);
            this.groupBox1.Controls.Add(this.lTargetServer);
            this.groupBox1.Location = new System.Drawing.Point(13, 34);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 150);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server";
            // 
            // tbTargetServer
            // 
            this.tbTargetServer.Location = new System.Drawing.Point(90, 25);
            this.tbTargetServer.Name = "tbTargetServer";
            this.tbTargetServer.Size = new System.Drawing.Size(238, 20);
            this.tbTargetServer.TabIndex = 1;
            this.tbTargetServer.Text = "localhost";
            // 
            // btnTargetTest
            // 
            this.btnTargetTest.Location = new System.Drawing.Point(221, 111);
            this.btnTargetTest.Name = "btnTargetTest";
            this.btnTargetTest.Size = new System.Drawing.Size(106, 23);
            this.btnTargetTest.TabIndex = 6;
            this.btnTargetTest.Text = "Test Connection";
            this.btnTargetTest.UseVisualStyleBackColor = true;
            this.btnTargetTest.Click += new System.EventHandler(this.btnTargetTest_Click);
            // 
            // tbTargetPassword
            // 
            this.tbTargetPassword.Location = new System.Drawing.Point(90, 80);
            this.tbTargetPassword.Name = "tbTargetPassword";
            this.tbTargetPassword.PasswordChar = '*';
            this.tbTargetPassword.Size = new System.Drawing.Size(238, 20);
            this.tbTargetPassword.TabIndex = 5;
            this.tbTargetPassword.Text = "Password";
            // 
            // lbTargetPassword
            // 
            this.lbTargetPassword.AutoSize = true;
            this.lbTargetPassword.Location = new System.Drawing.Point(11, 83);
            this.lbTargetPassword.Name = "lbTargetPassword";
            this.lbTargetPassword.Size = new System.Drawing.Size(53, 13);
            this.lbTargetPassword.TabIndex = 4;
            this.lbTargetPassword.Text = "Password";
            // 
            // tbTargetLogin
            // 
            this.tbTargetLogin.Location = new System.Drawing.Point(90, 54);
            this.tbTargetLogin.Name = "tbTargetLogin";
            this.tbTargetLogin.Size = new System.Drawing.Size(238, 20);
            this.tbTargetLogin.TabIndex = 3;
            this.tbTargetLogin.Text = "root";
            // 
            // lTargetLogin
            // 
            this.lTargetLogin.AutoSize = true;
            this.lTargetLogin.Location = new System.Drawing.Point(11, 57);
            this.lTargetLogin.Name = "lTargetLogin";
            this.lTargetLogin.Size = new System.Drawing.Size(33, 13);
            this.lTargetLogin.TabIndex = 2;
            this.lTargetLogin.Text = "Login";
            // 
            // lTargetServer
            // 
            this.lTargetServer.AutoSize = true;
            this.lTargetServer.Location = new System.Drawing.Point(11, 28);
            this.lTargetServer.Name = "lTargetServer";
            this.lTargetServer.Size = new System.Drawing.Size(38, 13);
            this.lTargetServer.TabIndex = 0;
            this.lTargetServer.Text = "Server";
            // 
            // tbTargetDatabase
            // 
            this.tbTargetDatabase.Location = new System.Drawing.Point(90, 19);
            this.tbTargetDatabase.Name = "tbTargetDatabase";
            this.tbTargetDatabase.Size = new System.Drawing.Size(238, 20);
            this.tbTargetDatabase.TabIndex = 1;
            // 
            // lTargetDatabase
            // 
            this.lTargetDatabase.AutoSize = true;
            this.lTargetDatabase.Location = new System.Drawing.Point(11, 22);
            this.lTargetDatabase.Name = "lTargetDatabase";
            this.lTargetDatabase.Size = new System.Drawing.Size(53, 13);
            this.lTargetDatabase.TabIndex = 0;
            this.lTargetDatabase.Text = "Database";
            // 
            // cbDelete
            // 
            this.cbDelete.AutoSize = true;
            this.cbDelete.Checked = true;
            this.cbDelete.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbDelete.Location = new System.Drawing.Point(14, 45);
            this.cbDelete.Name = "cbDelete";
            this.cbDelete.Size = new System.Drawing.Size(174, 17);
            this.cbDelete.TabIndex = 2;
            this.cbDelete.Text = "Overwrite the existing database";
            this.cbDelete.UseVisualStyleBackColor = true;
            this.cbDelete.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cbDelete);
            this.groupBox2.Controls.Add(this.tbTargetDatabase);
            this.groupBox2.Controls.Add(this.lTargetDatabase);
            this.groupBox2.Location = new System.Drawing.Point(13, 191);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(342, 81);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Database";
            // 
            // MySqlTargetUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "MySqlTargetUserControl";
            this.Size = new System.Drawing.Size(368, 282);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tbTargetServer;
        private System.Windows.Forms.Button btnTargetTest;
        private System.Windows.Forms.Label lTargetDatabase;
        private System.Windows.Forms.TextBox tbTargetPassword;
        private System.Windows.Forms.Label lbTargetPassword;
        private System.Windows.Forms.TextBox tbTargetLogin;
        private System.Windows.Forms.Label lTargetLogin;
        private System.Windows.Forms.Label lTargetServer;
        private System.Windows.Forms.TextBox tbTargetDatabase;
        private System.Windows.Forms.CheckBox cbDelete;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}
