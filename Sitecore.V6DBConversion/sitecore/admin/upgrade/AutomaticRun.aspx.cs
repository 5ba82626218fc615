/*
 * Admin page that runs the whole database conversion as an ordered list of steps. Clicking Start
 * disables the buttons and hands Utils.ShowFrame the query action=convert. A request carrying that
 * value runs every step from OnInit instead of building the page. Each step runs once per selected
 * database of its type, and all output goes to a uniquely named HTML report in the log folder.
 * Progress reaches the parent page as script blocks that change step CSS classes, re-enable
 * buttons and show a report link. The first failure stops the run.
 */
namespace Sitecore.V6DBConversion.sitecore.admin.upgrade
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.IO;
  using System.Web.UI.HtmlControls;
  using Configuration;
  using Data.DataProviders.Sql;
  using Data.Proxies;
  using Diagnostics;
  using Globalization;
  using IO;
  using StringExtensions;
  using V6DBConversion.Processors;
  using Web;

  public class AutomaticRun : AdminPage
  {
    protected override void OnInit(EventArgs e)
    {
      // Without action=convert the page goes through its normal lifecycle and nothing is
      // converted.
      if (Request.QueryString["action"] != "convert")
      {
        base.OnInit(e);
        return;
      }

      var contentDatabases = SelectDatabases.GetByType(SelectDatabases.DatabaseType.Content);
      var securityDatabases = SelectDatabases.GetByType(SelectDatabases.DatabaseType.Security);
      var archiveDatabases = SelectDatabases.GetByType(SelectDatabases.DatabaseType.Archive);

      string filePath;
      var reportStream = this.OpenReportStream(out filePath);

      // If the report file cannot be opened, the error has already been logged and no step runs.
      if (reportStream == null)
      {
        return;
      }

      // Shared by all steps; it starts true so a step whose databases are all skipped still ends
      // in the Finished state.
      var success = true;

      using (var sw = new StreamWriter(reportStream))
      {
        // The report writer stays attached while the steps run and is detached before the writer
        // is disposed.
        Utils.AttachOutput(sw);

        for (var i = 0; i < Steps.Count; i++)
        {
          var stepInfo = Steps[i];

          string[] databases;

          switch (stepInfo.ParameterType)
          {
            case StepParameterType.SecurityDatabase:
              databases = securityDatabases;
              break;
            case StepParameterType.ArchiveDatabase:
              databases = archiveDatabases;
              break;
            case StepParameterType.ContentDatabase:
              databases = contentDatabases;
              break;
            default:
              // Steps without a database type run exactly once, with an empty name.
              databases = new[] { string.Empty };
              break;
          }

          // Step i's status element sits at index 2*i+1 of divSteps.Controls, so step 0 maps to
          // control 1 and step 3 to control 7. The markup order must match the order of Steps.
          var stepControl = divSteps.Controls[2 * i + 1] as HtmlGenericControl;

          this.SetStepState(stepControl, StepState.Running);

          var headerWritten = false;

          foreach (var db in databases)
          {
            // A null precondition means the step runs for every database of its type.
            if (stepInfo.Precondition == null || stepInfo.Precondition.Invoke(db))
            {
              // The header is written once per step, and only if at least one database passes its
              // precondition.
              if (!headerWritten)
              {
                Utils.Out("<h1>" + stepInfo.Header + "</h1>");
                headerWritten = true;
              }

              try
              {
                using (new ProxyDisabler())
                {
                  // Only ProcessingResult.Failed counts as failure; any other result lets the run
                  // go on.
                  success = stepInfo.Execute.Invoke(db) != ProcessingResult.Failed;
                }
              }
              catch (Exception ex)
              {
                // An exception is logged with the step header and treated like a Failed result.
                Utils.Error(
                  "Failed to perform step '{0}', error message: '{1}'.".FormatWith(
                    stepInfo.Header,
                    ex.Message), ex);
                success = false;
              }

              // Stops the remaining databases of this step; the check after the loop then stops
              // the remaining steps.
              if (!success)
              {
                break;
              }
            }
          }

          // No database passed the precondition, so the report notes the step as skipped.
          if (!headerWritten)
          {
            Utils.Out("<h2>{0}</h2><div>This step was skipped.</div>".FormatWith(stepInfo.Header));
          }

          this.SetStepState(stepControl, success ? StepState.Finished : StepState.Failed);

          if (!success)
          {
            break;
          }
        }

        Utils.DetachOutput(sw);
      }

      var text = success ? "The database conversion has been completed" : "The database conversion failed";

      var statement = @"<script language='javascript'>
                       alert('{0}');
                     </script>";

      MainUtil.Out(statement.FormatWith(text), false);

      // On failure, Back and Start are re-enabled in the parent page so the run can be retried.
      if (!success)
      {
        statement = @"<script language='javascript'>
                   parent.document.getElementById('{0}').disabled = false; 
                 </script>";
        MainUtil.Out(statement.FormatWith(this.btnBack.ID), false);
        MainUtil.Out(statement.FormatWith(this.btnStart.ID), false);
      }

      statement = @"<script language='javascript'>
                          parent.document.getElementById('{0}').innerHTML = ""{1}""; 
                         </script>";

      // CreateTempFile yields the URL used for the report link.
      var url = TempFolder.CreateTempFile(filePath);

      var message = "<br/><a href='{0}' target='__blank'>View conversion report</a> (opens in a new window)".FormatWith(url);

      // Double quotes become single quotes because the text is placed inside a double-quoted
      // JavaScript string.
      MainUtil.Out(statement.FormatWith(this.lblLinkToOutput.ID, text + message.Replace('"', '\'')));

      // Ends the response so the rest of the page lifecycle does not run for the conversion
      // request.
      Response.End();
    }

    /// <summary>
    /// Sets the CSS class of the step element in the parent page; a state outside the three known
    /// ones gives an empty class.
    /// </summary>
    private void SetStepState(HtmlGenericControl control, StepState state)
    {
      const string Script = @"<script language='javascript'>
                          parent.document.getElementById('{0}').className = '{1}'; 
                        </script>";

      var className = string.Empty;

      switch (state)
      {
        case StepState.Running:
          className = SelectedStepCssClass;
          break;
        case StepState.Finished:
          className = CheckedStepCssClass;
          break;
        case StepState.Failed:
          className = ErrorStepCssClass;
          break;
      }

      MainUtil.Out(Script.FormatWith(control.ID, className));
    }

    /// <summary>
    /// Marks Back disabled and Start not enabled, then shows the response frame with
    /// action=convert, the value OnInit checks before converting.
    /// </summary>
    protected void btnStart_Click(object sender, EventArgs e)
    {
      this.btnBack.Attributes["disabled"] = "true";
      this.btnStart.Enabled = false;

      var queryString = new NameValueCollection { { "action", "convert" } };

      Utils.ShowFrame(this.pnlResponse, queryString);
    }

    /// <summary>
    /// Builds the report name as "dbconversion." plus today's date in yyyyMMdd form plus ".html"
    /// under Settings.LogFolder, made unique by Utils.GetUniqueFilename. Returns null after logging
    /// if the file cannot be opened.
    /// </summary>
    private Stream OpenReportStream(out string filePath)
    {
      filePath = OutputFileName.FormatWith(DateTime.Today.ToString("yyyyMMdd"));
      filePath = FileUtil.MakePath(Settings.LogFolder, filePath, '/');
      filePath = Utils.GetUniqueFilename(filePath);

      Stream stream;

      try
      {
        stream = System.IO.File.OpenWrite(FileUtil.MapPath(filePath));
      }
      catch (Exception ex)
      {
        Utils.Error("Failed to create an output file", ex);
        stream = null;
      }

      return stream;
    }

    /// <summary>
    /// One conversion step: its report header, the kind of database it runs against, the action for
    /// one database name, and an optional filter on that name.
    /// </summary>
    private struct StepInfo
    {
      public string Header;
      
      public StepParameterType ParameterType;

      public StepDelegate Execute;

      public PreconditionDelegate Precondition;
    }

    private enum StepState
    {
      Running = 1,

      Failed = 2,

      Finished = 3
    }

    /// <summary>
    /// Chooses which list from SelectDatabases a step is run against; None means a single run with
    /// an empty name.
    /// </summary>
    private enum StepParameterType
    {
      None,

      SecurityDatabase,

      ContentDatabase,

      ArchiveDatabase
    }

    private delegate bool PreconditionDelegate(string database);

    private delegate ProcessingResult StepDelegate(string database);

    /// <summary>
    /// Steps run in list order, and each index also picks the matching status element in divSteps.
    /// </summary>
    private List<StepInfo> Steps = new List<StepInfo>
      {
        new StepInfo
          {
            // The structure step runs only while ConvertStructure still reports unconverted items.
            Header = "Converting database structure",
            ParameterType = StepParameterType.None,
            Execute = (s) => new ConvertStructure().Convert(),
            Precondition = s => new ConvertStructure().GetNotConverted().Length > 0
          },
        new StepInfo
          {
            Header = "Transferring archive database",
            ParameterType = StepParameterType.ArchiveDatabase,
            Execute = dbName => new TransferArchives().ProcessDatabase(dbName, null, false, false)
          },
        new StepInfo
          {
            Header = "Transferring security accounts",
            ParameterType = StepParameterType.SecurityDatabase,
            Execute =
              dbName =>
                {
                  // The domain for a security database comes from the AdditionalInfo of its
                  // selection settings.
                  var domainName = SelectDatabases.Settings[dbName].AdditionalInfo;
                  // The last argument is true only when the domain name, compared in lower case,
                  // is "sitecore".
                  return new ConvertSecurityPage().ConvertAccounts(dbName, domainName, false, false, domainName.ToLower() == "sitecore" );
                }
          },
        new StepInfo
          {
            Header = "Converting security field",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => new ConvertSecurityPage().ConvertSecurityField(dbName)
          },
        new StepInfo
          {
            Header = "Updating fields",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => new UpdateFields().Process(dbName)
          },
        new StepInfo
          {
            Header = "Converting media links",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => new ConvertMediaLinks().Process(dbName)
          },
        new StepInfo
          {
            Header = "Converting masters to branches",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => new ConvertMasters().Convert(Factory.GetDatabase(dbName, true))
          },
        new StepInfo
          {
            Header = "Moving field type definitions",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => new MoveFieldTypes().Process(Factory.GetDatabase(dbName, true))
          },
        new StepInfo
          {
            Header = "Moving Html Editor profiles",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => new TransferHtmlEditorProfiles().Process(Factory.GetDatabase(dbName, true)),
            Precondition = dbName => dbName == "master"
          },
        new StepInfo
          {
            Header = "Converting IDs of virtual items",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => new ConvertVirtualItemIDs().Process(dbName)
          },
        new StepInfo
          {
            Header = "Installing update package to master database",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = dbName => InstallUpdatePackage.InstallUpgradePackage(dbName, true),
            Precondition = dbName => dbName == "master"
          },
        new StepInfo
          {
            Header = "Cleaning up databases",
            ParameterType = StepParameterType.ContentDatabase,
            Execute = 
              dbName =>
                {
                  // Master-only cleanup runs CleanupMasters and then CleanupSecurity, returning
                  // the first Failed result. Otherwise it returns the masters result, so a
                  // non-failed security result is not passed on.
                  var db = Factory.GetDatabase(dbName, true);
                  var cleanup = new CleanupProcessor(new DefaultOutput());
                  Utils.Out("<b>Cleaning up mastsers</b>");
                  var result = cleanup.CleanupMasters(db);

                  if (result == ProcessingResult.Failed)
                  {
                    return result;
                  }

                  Utils.Out("<b>Cleaning up security field</b>");
                  var securityResult = cleanup.CleanupSecurity(db);

                  if (securityResult == ProcessingResult.Failed)
                  {
                    return securityResult;
                  }

                  return result;
                },
            Precondition = dbName => dbName == "master"
          }
      };

    protected HtmlForm form;
    
    protected HtmlGenericControl divSteps;
    
    protected HtmlGenericControl divConvertStructure;

    protected HtmlGenericControl divConvertArchive;

    protected HtmlGenericControl divConvertAccounts;

    protected HtmlGenericControl divConvertSF;

    protected HtmlGenericControl divUpdateFields;

    protected HtmlGenericControl divConvertMediaLinks;

    protected HtmlGenericControl divConvertMasters;

    protected HtmlGenericControl divMoveFieldTypes;

    protected HtmlGenericControl divMoveHtmlProfiles;

    protected HtmlGenericControl divConvertProxies;

    protected HtmlGenericControl divInstallUP;

    protected HtmlGenericControl divCleanup;

    protected System.Web.UI.HtmlControls.HtmlInputButton btnBack;

    protected System.Web.UI.WebControls.Button btnStart;
    
    protected System.Web.UI.WebControls.Label lblLinkToOutput;
    
    protected System.Web.UI.WebControls.Panel pnlResponse;

    /// <summary>
    /// CSS classes for running, finished and failed steps.
    /// </summary>
    private const string SelectedStepCssClass = "selectedStep";

    private const string CheckedStepCssClass = "checkedStep";

    private const string ErrorStepCssClass = "failedStep";

    /// <summary>
    /// Format for the report file name, filled with the date in yyyyMMdd form.
    /// </summary>
    private const string OutputFileName = "dbconversion.{0}.html";
  }
}
