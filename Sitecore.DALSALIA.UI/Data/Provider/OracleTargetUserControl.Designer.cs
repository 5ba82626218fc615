namespace Sitecore.DALSALIA.Data.Provider
{
    public partial class OracleTargetUserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tbTargetPassword;
        private System.Windows.Forms.TextBox tbTargetServer;
        private System.Windows.Forms.Button btnSourceTest;
        private System.Windows.Forms.Label lbSourcePassword;
        private System.Windows.Forms.Label lSourceServer;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox tbTargetDatabase;
        private System.Windows.Forms.Label lbTargetDatabase;
        private System.Windows.Forms.TextBox tbTargetTBN;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowseDialog;
        private System.Windows.Forms.CheckBox cbDelete;
        private System.Windows.Forms.Label label2;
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
            this.tbTargetPassword = new System.Windows.Forms.TextBox();
            this.tbTargetServer = new System.Windows.Forms.TextBox();
            this.btnSourceTest = new System.Windows.Forms.Button();
            this.lbSourcePassword = new System.Windows.Forms.Label();
            this.lSourceServer = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbDelete = new System.Windows.Forms.CheckBox();
            this.tbTargetTBN = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbTargetDatabase = new System.Windows.Forms.TextBox();
            this.lbTargetDatabase = new System.Windows.Forms.Label();
            this.folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.label2 = new System.Windows.Forms.Label();
            this.odpVersionCombo = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.odpVersionCombo);
            this.groupBox1.Controls.Add(this.tbTargetPassword);
            this.groupBox1.Controls.Add(this.tbTargetServer);
            this.groupBox1.Controls.Add(this.btnSourceTest);
            this.groupBox1.Controls.Add(this.lbSourcePassword);
            this.groupBox1.Controls.Add(this.lSourceServer);
            this.groupBox1.Location = new System.Drawing.Point(13, 34);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 138);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server";
            // 
            // tbTargetPassword
            // 
            this.tbTargetPassword.Location = new System.Drawing.Point(118, 55);
            this.tbTargetPassword.Name = "tbTargetPassword";
            this.tbTargetPassword.PasswordChar = '*';
            this.tbTargetPassword.Size = new System.Drawing.Size(209, 20);
            this.tbTargetPassword.TabIndex = 3;
            this.tbTargetPassword.Text = "manager";
            // 
            // tbTargetServer
            // 
            this.tbTargetServer.Location = new System.Drawing.Point(118, 28);
            this.tbTargetServer.Name = "tbTargetServer";
            this.tbTargetServer.Size = new System.Drawing.Size(209, 20);
            this.tbTargetServer.TabIndex = 1;
            this.tbTargetServer.Text = "XE";
            // 
            // btnSourceTest
            // 
            this.btnSourceTest.Location = new System.Drawing.Point(230, 108);
            this.btnSourceTest.Name = "btnSourceTest";
            this.btnSourceTest.Size = new System.Drawing.Size(106, 23);
            this.btnSourceTest.TabIndex = 4;
            this.btnSourceTest.Text = "Test Connection";
            this.btnSourceTest.UseVisualStyleBackColor = true;
            this.btnSourceTest.Click += new System.EventHandler(this.btnSourceTest_Click);
            // 
            // lbSourcePassword
            // 
            this.lbSourcePassword.AutoSize = true;
            this.lbSourcePassword.Location = new System.Drawing.Point(10, 58);
            this.lbSourcePassword.Name = "lbSourcePassword";
            this.lbSourcePassword.Size = new System.Drawing.Size(90, 13);
            this.lbSourcePassword.TabIndex = 2;
            this.lbSourcePassword.Text = "System Password";
            // 
            // lSourceServer
            // 
            this.lSourceServer.AutoSize = true;
            this.lSourceServer.Location = new System.Drawing.Point(10, 31);
            this.lSourceServer.Name = "lSourceServer";
            this.lSourceServer.Size = new System.Drawing.Size(82, 13);
            this.lSourceServer.TabIndex = 0;
            this.lSourceServer.Text = "Oracle Instance";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cbDelete);
            this.groupBox2.Controls.Add(this.tbTargetTBN);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.tbTargetDatabase);
            this.groupBox2.Controls.Add(this.lbTargetDatabase);
            this.groupBox2.Location = new System.Drawing.Point(13, 178);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(342, 107);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Database";
            // 
            // cbDelete
            // 
            this.cbDelete.AutoSize = true;
            this.cbDelete.Checked = true;
            this.cbDelete.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbDelete.Location = new System.Drawing.Point(13, 75);
            this.cbDelete.Name = "cbDelete";
            this.cbDelete.Size = new System.Drawing.Size(128, 17);
            this.cbDelete.TabIndex = 7;
            this.cbDelete.Text = "Recreate the schema";
            this.cbDelete.UseVisualStyleBackColor = true;
            this.cbDelete.Visible = false;
            // 
            // tbTargetTBN
            // 
            this.tbTargetTBN.Location = new System.Drawing.Point(118, 22);
            this.tbTargetTBN.Name = "tbTargetTBN";
            this.tbTargetTBN.Size = new System.Drawing.Size(209, 20);
            this.tbTargetTBN.TabIndex = 1;
            this.tbTargetTBN.Text = "USERS";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(97, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Target Tablespace";
            // 
            // tbTargetDatabase
            // 
            this.tbTargetDatabase.Location = new System.Drawing.Point(118, 50);
            this.tbTargetDatabase.Name = "tbTargetDatabase";
            this.tbTargetDatabase.Size = new System.Drawing.Size(209, 20);
            this.tbTargetDatabase.TabIndex = 6;
            this.tbTargetDatabase.Text = "sccore";
            // 
            // lbTargetDatabase
            // 
            this.lbTargetDatabase.AutoSize = true;
            this.lbTargetDatabase.Location = new System.Drawing.Point(10, 53);
            this.lbTargetDatabase.Name = "lbTargetDatabase";
            this.lbTargetDatabase.Size = new System.Drawing.Size(80, 13);
            this.lbTargetDatabase.TabIndex = 5;
            this.lbTargetDatabase.Text = "Target Schema";
            // 
            // folderBrowseDialog
            // 
            this.folderBrowseDialog.ShowNewFolderButton = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 85);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "ODP Version";
            // 
            // odpVersionCombo
            // 
            this.odpVersionCombo.Items.AddRange(new object[] {
            "Auto"});
            this.odpVersionCombo.Location = new System.Drawing.Point(118, 81);
            this.odpVersionCombo.Name = "odpVersionCombo";
            this.odpVersionCombo.Size = new System.Drawing.Size(209, 21);
            this.odpVersionCombo.TabIndex = 6;
            this.odpVersionCombo.Text = "Auto";
            // 
            // OracleTargetUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "OracleTargetUserControl";
            this.Size = new System.Drawing.Size(367, 309);
            this.Load += new System.EventHandler(this.OracleTargetUserControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
