/*
 * Tests the step that installs the update package into master, and the automatic run of every
 * step. Each test signs in, selects databases and posts the step's page. It then follows the frame
 * that runs the step and asserts on its markup and text. Results are read back through the
 * Sitecore API: items, the ConversionDate property, users and security fields. Dispose rebuilds
 * the databases, and with them the package file that the install test deletes or alters.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Security.Accounts;
using Xunit;

namespace Sitecore.V6DBConversion.Tests
{
  /// <summary>
  /// The update package step from its page and the automatic run from its page, on the stand-in site (databases.sh: the
  /// package of databases/package with UPT_poststeps' runner as post step); results read back through the stand-in.
  /// </summary>
  [Collection("site")]
  public class UpdateTests : IDisposable
  {
    private const string Root = "/sitecore/admin/upgrade/";
    /// <summary>
    /// The package file databases.sh places in the site, which the missing and broken cases delete
    /// or change.
    /// </summary>
    private static readonly string Package = Path.Combine(Site.Folder, "site/sitecore/admin/Packages/upgrade.update");
    private readonly Site site;

    public UpdateTests(Site site)
    {
      this.site = site;
      AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Site.Folder, "site/App_Data/"));
    }

    public void Dispose()
    {
      site.Reset();
    }

    private static Database Master
    {
      get { return Factory.GetDatabase("master"); }
    }

    [Theory]
    [InlineData("whole")]
    [InlineData("missing")]
    [InlineData("broken")]
    public void Install_update_package_installs_into_master_runs_the_post_step_and_links_the_files(string package)
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      PagesTests.Select(browser, name => name == "master", "rbnManualConversion");
      // Master is converted first, since the package is installed into the converted database.
      browser.Get("ConvertStructure.aspx?action=Convert");
      if (package == "missing")
        File.Delete(Package);
      if (package == "broken")
        using (var zip = System.IO.Compression.ZipFile.Open(Package, System.IO.Compression.ZipArchiveMode.Update))
        using (var writer = new StreamWriter(zip.CreateEntry("changeditems/master/broken_{0}").Open()))
          writer.Write("<changeItemCommand><collisionbehavior>");
      browser.Get("InstallUpdatePackage.aspx");

      // The POST's response carries the frame that runs the install, and fetching that source
      // gives the run's output.
      Page run = browser.Get(SecurityTests.FrameSource(browser.Post("InstallUpdatePackage.aspx", "cblDatabases$0", "master", "btnInstallPackage", "Install")));

      // the page ends its run either way: the install button comes back
      Assert.Contains("getElementById('btnInstallPackage').disabled = false", run.Body);
      // an entry the installer reports as an error fails the install: no success, no conversion date
      if (package == "broken")
      {
        Assert.Contains("##Error: Failed to install the update package", run.Text);
        Assert.DoesNotContain("installed successfully", run.Text);
        Assert.True(string.IsNullOrEmpty(Master.Properties["ConversionDate"]));
        return;
      }
      if (package == "missing")
      {
        // The page text keeps the quotes as &#39; entities.
        Assert.Contains("##Error: Cannot find update package by path &#39;" + Package + "&#39;.", run.Text);
        Assert.DoesNotContain("Exception", run.Body);
        Assert.Null(Master.GetItem("/sitecore/content/Intranet/Home"));
        return;
      }
      Assert.Matches("Update package has been installed successfully .*Errors: 0 .*Update package post actions have been installed successfully", run.Text);
      Assert.NotNull(Master.GetItem("/sitecore/content/Intranet/Home"));
      Assert.NotNull(Master.GetItem("/sitecore/templates/Intranet"));
      // The conversion date is eight digits, "T" and six digits.
      Assert.Matches("^\\d{8}T\\d{6}$", Master.Properties["ConversionDate"]);
      // history, log and post-action files, linked and served
      string[] links = Regex.Matches(run.Body, "<a href='([^']*)'").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
      // The three links in the order the page writes them: history, log and post-action log.
      Assert.Equal(new[] { "messages.xml", "upgrade.log", "PostActionsHistory.log" }, links.Select(Path.GetFileName));
      // The site URL ends in /sitecore/admin/upgrade/, so "../../.." plus a link that starts with
      // '/' resolves from the site root.
      Assert.Contains("Installing package: ", browser.Get("../../.." + links[1]).Body);
      Assert.Contains("Info: The post step 'UPT_poststeps.PoststepsRunner, UPT_poststeps' of the package 'upgrade' has been run.", browser.Get("../../.." + links[2]).Body);
    }

    [Fact]
    public void Automatic_run_goes_through_the_twelve_steps_and_links_its_report()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      // All databases are selected, with the automatic conversion option.
      PagesTests.Select(browser, name => true, "rbnAutomaticConversion");
      browser.Get("AutomaticRun.aspx");

      Page run = browser.Get(SecurityTests.FrameSource(browser.Post("AutomaticRun.aspx", "btnStart", "Start")));

      // Every step's div must be marked as checked, in exactly this order.
      Assert.Equal(new[] { "divConvertStructure", "divConvertArchive", "divConvertAccounts", "divConvertSF", "divUpdateFields", "divConvertMediaLinks",
          "divConvertMasters", "divMoveFieldTypes", "divMoveHtmlProfiles", "divConvertProxies", "divInstallUP", "divCleanup" },
        Regex.Matches(run.Body, "getElementById\\('(\\w+)'\\)\\.className = 'checkedStep'").Cast<Match>().Select(m => m.Groups[1].Value));
      Assert.Contains("alert('The database conversion has been completed')", run.Body);
      string report = Regex.Match(run.Body, "<a href='([^']*)' target='__blank'>View conversion report").Groups[1].Value;
      Assert.Matches("<h1>Transferring security accounts</h1>.*<h1>Installing update package to master database</h1>.*<h1>Cleaning up databases</h1>",
        browser.Get("../../.." + report).Body.Replace("\n", " "));
      // the steps' results, read back
      Assert.True(User.Exists("sitecore\\jdoe"));
      // The security field written by the account step begins with this rule text.
      Assert.StartsWith("ar|sitecore\\Editors|pe|+item:read|-item:write|", Factory.GetDatabase("content").GetItem(ID.Parse("{16000000-0000-0000-0000-000000000003}"))[FieldIDs.Security]);
      Assert.NotNull(Master.GetItem("/sitecore/content/Intranet/Home"));
      Assert.NotEmpty(Master.Properties["ConversionDate"]);
    }
  }
}
