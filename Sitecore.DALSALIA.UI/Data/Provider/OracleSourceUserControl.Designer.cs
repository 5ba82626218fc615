namespace Sitecore.DALSALIA.Data.Provider
{
    public partial class OracleSourceUserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lbSourceUser;
        private System.Windows.Forms.ComboBox tbSourceUser;
        private System.Windows.Forms.Button btnSourceTest;
        private System.Windows.Forms.Label lbSourcePassword;
        private System.Windows.Forms.Label lSourceServer;
        private System.Windows.Forms.TextBox tbSourceServer;
        private System.Windows.Forms.TextBox tbSourcePassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox odpVersionCombo;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbSourcePassword = new System.Windows.Forms.TextBox();
            this.tbSourceServer = new System.Windows.Forms.TextBox();
            this.lbSourceUser = new System.Windows.Forms.Label();
            this.tbSourceUser = new System.Windows.Forms.ComboBox();
            this.btnSourceTest = new System.Windows.Forms.Button();
            this.lbSourcePassword = new System.Windows.Forms.Label();
            this.lSourceServer = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.odpVersionCombo = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbSourcePassword);
            this.groupBox1.Controls.Add(this.tbSourceServer);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.lbSourceUser);
            this.groupBox1.Controls.Add(this.odpVersionCombo);
            this.groupBox1.Controls.Add(this.tbSourceUser);
            this.groupBox1.Controls.Add(this.btnSourceTest);
            this.groupBox1.Controls.Add(this.lbSourcePassword);
            this.groupBox1.Controls.Add(this.lSourceServer);
            this.groupBox1.Location = new System.Drawing.Point(13, 34);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 172);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server";
            // 
            // tbSourcePassword
            // 
            this.tbSourcePassword.Location = new System.Drawing.Point(94, 80);
            this.tbSourcePassword.Name = "tbSourcePassword";
            this.tbSourcePassword.PasswordChar = '*';
            this.tbSourcePassword.Size = new System.Drawing.Size(235, 20);
            this.tbSourcePassword.TabIndex = 5;
            this.tbSourcePassword.Text = "Password";
            // 
            // tbSourceServer
            // 
            this.tbSourceServer.Location = new System.Drawing.Point(94, 25);
            this.tbSourceServer.Name = "tbSourceServer";
            this.tbSourceServer.Size = new System.Drawing.Size(234, 20);
            this.tbSourceServer.TabIndex = 1;
            this.tbSourceServer.Text = "XE";
            // 
            // lbSourceUser
            // 
            this.lbSourceUser.AutoSize = true;
            this.lbSourceUser.Location = new System.Drawing.Point(11, 57);
            this.lbSourceUser.Name = "lbSourceUser";
            this.lbSourceUser.Size = new System.Drawing.Size(83, 13);
            this.lbSourceUser.TabIndex = 2;
            this.lbSourceUser.Text = "Source Schema";
            // 
            // tbSourceUser
            // 
            this.tbSourceUser.Items.AddRange(new object[] {
            "sccore",
            "scmaster",
            "scweb"});
            this.tbSourceUser.Location = new System.Drawing.Point(94, 53);
            this.tbSourceUser.Name = "tbSourceUser";
            this.tbSourceUser.Size = new System.Drawing.Size(235, 21);
            this.tbSourceUser.TabIndex = 3;
            this.tbSourceUser.Text = "sccore";
            // 
            // btnSourceTest
            // 
            this.btnSourceTest.Location = new System.Drawing.Point(222, 133);
            this.btnSourceTest.Name = "btnSourceTest";
            this.btnSourceTest.Size = new System.Drawing.Size(106, 23);
            this.btnSourceTest.TabIndex = 6;
            this.btnSourceTest.Text = "Test Connection";
            this.btnSourceTest.UseVisualStyleBackColor = true;
            this.btnSourceTest.Click += new System.EventHandler(this.btnSourceTest_Click);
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
            // lSourceServer
            // 
            this.lSourceServer.AutoSize = true;
            this.lSourceServer.Location = new System.Drawing.Point(11, 28);
            this.lSourceServer.Name = "lSourceServer";
            this.lSourceServer.Size = new System.Drawing.Size(82, 13);
            this.lSourceServer.TabIndex = 0;
            this.lSourceServer.Text = "Oracle Instance";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 109);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "ODP Version";
            // 
            // odpVersionCombo
            // 
            this.odpVersionCombo.Items.AddRange(new object[] {
            "Auto"});
            this.odpVersionCombo.Location = new System.Drawing.Point(93, 106);
            this.odpVersionCombo.Name = "odpVersionCombo";
            this.odpVersionCombo.Size = new System.Drawing.Size(235, 21);
            this.odpVersionCombo.TabIndex = 3;
            this.odpVersionCombo.Text = "Auto";
            // 
            // OracleSourceUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "OracleSourceUserControl";
            this.Size = new System.Drawing.Size(367, 223);
            this.Load += new System.EventHandler(this.OracleSourceUserControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
