/*
 * Lets the user pick the SQLite file to write to, through the text box or a save-file dialog. It
 * builds the same version 3, BinaryGUID connection string as the source panel. Test always
 * succeeds, so the only check is the non-blank path in TestBeforeStart. DeleteIfExist reports the
 * overwrite check box, which starts checked but hidden.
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
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls;
using Sitecore.DALSALIA.UI.Message;
using Sitecore.DALSALIA.UI.Properties;
using MessageBox = Sitecore.DALSALIA.UI.Message.MessageBox;

namespace Sitecore.DALSALIA.Data.Provider
{
  /// <summary>
  /// Keeps the target path in the text box and the overwrite choice in the check box, and these two
  /// controls are its only state. Connection and SetArgs convert between that path and a SQLite
  /// connection string. Provider, DirectionType and Parameters return fixed values: SQLITE, TARGET
  /// and a new empty dictionary on each read. Calling SetArgs changes what Connection and
  /// DeleteIfExist return afterwards.
  /// </summary>
  public class SQLiteTargetUserControl : TestConnectionUserControl
  {
    private IContainer components;
    private GroupBox gbSourceDatabase;
    private Button btnTargetBrowse;
    private TextBox tbTargetFile;
    private Label lTargetFile;
    private CheckBox cbDelete;
    private SaveFileDialog saveFileDialog;

    public SQLiteTargetUserControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// A blank path shows a message naming the target file and returns false, so the base checks
    /// never run.
    /// </summary>
    public override bool TestBeforeStart()
    {
      if (this.tbTargetFile.Text.IsBlank())
      {
        MessageBox.CannotBeEmpty(Resources.TARGET_FILE);
        return false;
      }
      return base.TestBeforeStart();
    }

    /// <summary>
    /// Neither the path nor the file is checked; any path that got past TestBeforeStart is
    /// accepted.
    /// </summary>
    public override TestResult Test()
    {
      return TestResult.SuccessfulTestResult;
    }

    /// <summary>
    /// If the dialog is cancelled the typed path stays; if it is confirmed, the chosen file name
    /// replaces it.
    /// </summary>
    private void btnTargetBrowse_Click(object sender, EventArgs e)
    {
      if (this.saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        this.tbTargetFile.Text = this.saveFileDialog.FileName;
      }
    }

    public override void SetArgs(ProviderArgs args)
    {
      // Any other keys in the stored string are lost, because Connection rebuilds the string from
      // the path alone.
      var connectionStringBuilder = new SQLiteConnectionStringBuilder(args.ConnectionString);
      this.tbTargetFile.Text = connectionStringBuilder.DataSource;
      // The check box is never made visible, so this line is the only way its starting value of
      // true can change.
      this.cbDelete.Checked = args.DeleteIfExist;
    }

    public override string Connection
    {
      get
      {
        // The string is rebuilt from the text box on every read; typing D:\out.db gives a data
        // source of D:\out.db, version 3 and binary GUIDs.
        var sqliteConnectionStringBuilder = new SQLiteConnectionStringBuilder
        {
          DataSource = this.tbTargetFile.Text,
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

    public override DirectionType DirectionType
    {
      get
      {
        return DirectionType.TARGET;
      }
    }

    public override IDictionary<string, string> Parameters
    {
      get
      {
        // Each read returns a new empty dictionary, so a caller that edits it changes nothing
        // here.
        return new Dictionary<string, string>();
      }
    }

    public override bool DeleteIfExist
    {
      get
      {
        // This is true unless SetArgs received args whose DeleteIfExist was false.
        return this.cbDelete.Checked;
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

    /// <summary>
    /// The text box starts as C:\core.db, so the blank check fails only after the user clears it.
    /// </summary>
    private void InitializeComponent()
    {
      this.gbSourceDatabase = new GroupBox();
      this.cbDelete = new CheckBox();
      this.btnTargetBrowse = new Button();
      this.tbTargetFile = new TextBox();
      this.lTargetFile = new Label();
      this.saveFileDialog = new SaveFileDialog();
      this.gbSourceDatabase.SuspendLayout();
      this.SuspendLayout();

      this.gbSourceDatabase.Controls.Add(this.cbDelete);
      this.gbSourceDatabase.Controls.Add(this.btnTargetBrowse);
      this.gbSourceDatabase.Controls.Add(this.tbTargetFile);
      this.gbSourceDatabase.Controls.Add(this.lTargetFile);
      this.gbSourceDatabase.Location = new Point(13, 34);
      this.gbSourceDatabase.Name = "gbSourceDatabase";
      this.gbSourceDatabase.Size = new Size(342, 90);
      this.gbSourceDatabase.TabIndex = 0;
      this.gbSourceDatabase.TabStop = false;
      this.gbSourceDatabase.Text = "Database";

      this.cbDelete.AutoSize = true;
      this.cbDelete.Checked = true;
      this.cbDelete.CheckState = CheckState.Checked;
      this.cbDelete.Location = new Point(14, 59);
      this.cbDelete.Name = "cbDelete";
      this.cbDelete.Size = new Size(174, 17);
      this.cbDelete.TabIndex = 3;
      this.cbDelete.Text = "Overwrite the existing database";
      this.cbDelete.UseVisualStyleBackColor = true;
      this.cbDelete.Visible = false;

      this.btnTargetBrowse.Location = new Point(251, 20);
      this.btnTargetBrowse.Name = "btnTargetBrowse";
      this.btnTargetBrowse.Size = new Size(75, 23);
      this.btnTargetBrowse.TabIndex = 2;
      this.btnTargetBrowse.Text = "Save As...";
      this.btnTargetBrowse.UseVisualStyleBackColor = true;
      this.btnTargetBrowse.Click += new EventHandler(this.btnTargetBrowse_Click);

      this.tbTargetFile.Location = new Point(79, 22);
      this.tbTargetFile.Name = "tbTargetFile";
      this.tbTargetFile.Size = new Size(166, 20);
      this.tbTargetFile.TabIndex = 1;
      this.tbTargetFile.Text = @"C:\core.db";

      this.lTargetFile.AutoSize = true;
      this.lTargetFile.Location = new Point(12, 25);
      this.lTargetFile.Name = "lTargetFile";
      this.lTargetFile.Size = new Size(23, 13);
      this.lTargetFile.TabIndex = 0;
      this.lTargetFile.Text = "File";

      this.saveFileDialog.DefaultExt = "*.db";
      this.saveFileDialog.Filter = "SQLite database file|*.db";

      this.AutoScaleDimensions = new SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.gbSourceDatabase);
      this.Name = "SQLiteTargetUserControl";
      this.Size = new Size(365, 135);
      this.gbSourceDatabase.ResumeLayout(false);
      this.gbSourceDatabase.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
