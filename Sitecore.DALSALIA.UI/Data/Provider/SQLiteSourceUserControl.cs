/*
 * Lets the user pick an existing SQLite database file as the data source and turns that path into
 * a SQLite connection string. The path comes from the text box, the open-file dialog or SetArgs,
 * which reads DataSource back out of a stored connection string. Test checks in order: blank path,
 * file missing on disk, then a schema check through an SQLiteProvider built from the same
 * connection string. Each failure is returned as a TestResult that wraps an exception, not thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Schema;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
using Sitecore.DALSALIA.UI.Message;
using Sitecore.DALSALIA.UI.Properties;
using MessageBox = Sitecore.DALSALIA.UI.Message.MessageBox;

namespace Sitecore.DALSALIA.Data.Provider
{
  public class SQLiteSourceUserControl : TestConnectionUserControl, IProviderArgsBuilder
  {
    private IContainer components;
    private GroupBox gbSourceDatabase;
    private Button btnSourceBrowse;
    private TextBox tbSourceFile;
    private Label lSourceFile;
    private Button btnSourceTest;
    private OpenFileDialog openFileDialog;

    public SQLiteSourceUserControl()
    {
      this.InitializeComponent();
    }

    public override bool TestBeforeStart()
    {
      // A blank path shows a message and stops here, before the base checks run.
      if (this.tbSourceFile.Text.IsBlank())
      {
        MessageBox.CannotBeEmpty(Resources.SOURCE_FILE);
        return false;
      }
      return base.TestBeforeStart();
    }

    public override TestResult Test()
    {
      if (this.tbSourceFile.Text.IsBlank())
      {
        var fieldName = Resources.FILE;
        var message = Resources.CANNOT_BE_NULL_OR_EMPTY.FormatWith(new object[] { fieldName });
        return new TestResult(new ArgumentNullException(fieldName, message));
      }
      // This runs before any provider is built, so a missing file is reported as a
      // FileNotFoundException that carries the path, and no connection is attempted.
      if (!File.Exists(this.tbSourceFile.Text))
      {
        var exception = new FileNotFoundException(Resources.FILENOTFOUND.FormatWith(new object[] { this.tbSourceFile.Text }), this.tbSourceFile.Text);
        return new TestResult(exception);
      }
      var dataProvider = new SQLiteProvider(this.Connection);
      try
      {
        // Only whether this call throws matters here; any exception, including a connection
        // failure, becomes a failed TestResult.
        SchemaManager.IsExistOrEmpty(dataProvider, true);
      }
      catch (Exception ex)
      {
        return new TestResult(ex);
      }
      return TestResult.SuccessfulTestResult;
    }

    private void btnSourceBrowse_Click(object sender, EventArgs e)
    {
      if (this.openFileDialog.ShowDialog() == DialogResult.OK)
      {
        this.tbSourceFile.Text = this.openFileDialog.FileName;
      }
    }

    private void btnSourceTest_Click(object sender, EventArgs e)
    {
      // The test result is shown to the user, tagged with SOURCE.
      MessageBox.TestResultShow(this.Test(), this.DirectionType);
    }

    public override void SetArgs(ProviderArgs args)
    {
      // Only DataSource is taken from the stored string; Version and BinaryGUID are dropped
      // because Connection always sets them again.
      var connectionStringBuilder = new SQLiteConnectionStringBuilder(args.ConnectionString);
      this.tbSourceFile.Text = connectionStringBuilder.DataSource;
    }

    public override DirectionType DirectionType
    {
      get
      {
        return DirectionType.SOURCE;
      }
    }

    public override IDictionary<string, string> Parameters
    {
      get
      {
        return new Dictionary<string, string>();
      }
    }

    public override string Connection
    {
      get
      {
        // The string is rebuilt from the text box on every read, so it always follows the current
        // path. For example, C:\core.db gives a data source of C:\core.db with version 3 and GUIDs
        // stored as binary.
        var sqliteConnectionStringBuilder = new SQLiteConnectionStringBuilder
        {
          DataSource = this.tbSourceFile.Text,
          Version = 3,
          BinaryGUID = true
        };
        return sqliteConnectionStringBuilder.ToString();
      }
    }

    public override Sitecore.DALSALIA.Data.DataSource Provider
    {
      get
      {
        return DataSource.SQLITE;
      }
    }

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
      this.gbSourceDatabase = new GroupBox();
      this.btnSourceTest = new Button();
      this.btnSourceBrowse = new Button();
      this.tbSourceFile = new TextBox();
      this.lSourceFile = new Label();
      this.openFileDialog = new OpenFileDialog();
      this.gbSourceDatabase.SuspendLayout();
      this.SuspendLayout();

      this.gbSourceDatabase.Controls.Add(this.btnSourceTest);
      this.gbSourceDatabase.Controls.Add(this.btnSourceBrowse);
      this.gbSourceDatabase.Controls.Add(this.tbSourceFile);
      this.gbSourceDatabase.Controls.Add(this.lSourceFile);
      this.gbSourceDatabase.Location = new Point(13, 34);
      this.gbSourceDatabase.Name = "gbSourceDatabase";
      this.gbSourceDatabase.Size = new Size(342, 90);
      this.gbSourceDatabase.TabIndex = 0;
      this.gbSourceDatabase.TabStop = false;
      this.gbSourceDatabase.Text = "Database";

      this.btnSourceTest.Location = new Point(220, 52);
      this.btnSourceTest.Name = "btnSourceTest";
      this.btnSourceTest.Size = new Size(106, 23);
      this.btnSourceTest.TabIndex = 3;
      this.btnSourceTest.Text = "Test Connection";
      this.btnSourceTest.UseVisualStyleBackColor = true;
      this.btnSourceTest.Click += new EventHandler(this.btnSourceTest_Click);

      this.btnSourceBrowse.Location = new Point(251, 20);
      this.btnSourceBrowse.Name = "btnSourceBrowse";
      this.btnSourceBrowse.Size = new Size(75, 23);
      this.btnSourceBrowse.TabIndex = 2;
      this.btnSourceBrowse.Text = "Browse ...";
      this.btnSourceBrowse.UseVisualStyleBackColor = true;
      this.btnSourceBrowse.Click += new EventHandler(this.btnSourceBrowse_Click);

      this.tbSourceFile.Location = new Point(73, 22);
      this.tbSourceFile.Name = "tbSourceFile";
      this.tbSourceFile.Size = new Size(172, 20);
      this.tbSourceFile.TabIndex = 1;
      this.tbSourceFile.Text = @"C:\core.db";

      this.lSourceFile.AutoSize = true;
      this.lSourceFile.Location = new Point(12, 25);
      this.lSourceFile.Name = "lSourceFile";
      this.lSourceFile.Size = new Size(23, 13);
      this.lSourceFile.TabIndex = 0;
      this.lSourceFile.Text = "File";

      this.openFileDialog.DefaultExt = "*.db";
      this.openFileDialog.Filter = "SQLite database file|*.db";
      this.openFileDialog.FilterIndex = 0;

      this.AutoScaleDimensions = new SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.gbSourceDatabase);
      this.Name = "SQLiteSourceUserControl";
      this.Size = new Size(365, 145);
      this.gbSourceDatabase.ResumeLayout(false);
      this.gbSourceDatabase.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
