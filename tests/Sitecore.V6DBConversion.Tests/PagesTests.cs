/*
 * Drives the upgrade admin pages over HTTP, each test with a fresh Browser on the one Site fixture
 * that xunit shares across the "site" collection and runs one test at a time. A test signs in,
 * usually posts the database selection form through Select, then asks for a page and checks its
 * status, redirect Location or text. Rows reads the selection table out of a page's HTML into Row
 * objects. Select posts that table back, changing only the checkboxes and the conversion mode.
 * SecurityTests uses both helpers too.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Sitecore.V6DBConversion.Tests
{
  /// <summary>
  /// xunit creates a single Site for every class marked [Collection("site")] and passes it to their
  /// constructors, so PagesTests and SecurityTests see the same site.
  /// </summary>
  [CollectionDefinition("site")]
  public class SiteCollection : ICollectionFixture<Site>
  {
  }

  /// <summary>The pages through HTTP, on the stand-in site of databases.sh (password of sitecore\admin: "b").</summary>
  [Collection("site")]
  public class PagesTests
  {
    /// <summary>
    /// The common URL prefix of the pages; Browser.Get and Post are given page names relative to
    /// it, and Locations are compared against it.
    /// </summary>
    private const string Root = "/sitecore/admin/upgrade/";
    private readonly Site site;

    public PagesTests(Site site)
    {
      this.site = site;
    }

    // A page, and each step's run address as its own frame asks for it: without a session, the redirect and nothing run.
    [Theory]
    [InlineData("SelectDatabases.aspx", "%2fsitecore%2fadmin%2fupgrade%2fSelectDatabases.aspx")]
    [InlineData("ConvertStructure.aspx?action=Convert", "%2fsitecore%2fadmin%2fupgrade%2fConvertStructure.aspx%3faction%3dConvert")]
    [InlineData("UpdateFields.aspx?action=UpdateFields", null)]
    [InlineData("ConvertMediaLinks.aspx?action=ConvertLinks", null)]
    [InlineData("VirtualItemIDs.aspx?action=UpdateProxies", null)]
    [InlineData("Cleanup.aspx?action=CleanupMasters", null)]
    [InlineData("TransferArchives.aspx?action=start", null)]
    [InlineData("InstallUpdatePackage.aspx?action=InstallPackage", null)]
    [InlineData("ConvertSecurityPage.aspx?action=ConvertAccounts", null)]
    [InlineData("AutomaticRun.aspx?action=convert", null)]
    [InlineData("MoveFieldTypes.aspx?action=MoveFieldTypes", null)]
    [InlineData("ConvertMasters.aspx?action=ConvertMasters", null)]
    [InlineData("FillFieldsInformation.aspx", null)]
    public void A_request_without_a_session_goes_to_login_and_runs_nothing(string address, string returnUrl)
    {
      // A signed-in session first chooses the databases and records the table, so the check below
      // can show the anonymous request left that state as it was.
      var admin = new Browser(site);
      admin.SignIn(Root + "SelectDatabases.aspx");
      Select(admin, true, "rbnManualConversion");
      string[] before = Rows(admin.Get("SelectDatabases.aspx")).Select(r => r.Description).ToArray();

      // A new Browser carries no sign-in, so this request has no session.
      Page page = new Browser(site).Get(address);

      // Found is HTTP 302, the redirect to the login page.
      Assert.Equal(HttpStatusCode.Found, page.Status);
      // Where returnUrl is null, the concatenation gives just "...Login.aspx?returnUrl=" and only
      // that prefix is checked. Where it's given, it is the requested address URL-encoded, query
      // string included.
      Assert.StartsWith(Root + "Login.aspx?returnUrl=" + returnUrl, page.Location);
      // Identical descriptions, state included, show the step's action request changed no
      // database.
      Assert.Equal(before, Rows(admin.Get("SelectDatabases.aspx")).Select(r => r.Description));
    }

    [Theory]
    [InlineData("admin", "b", true)]
    [InlineData("sitecore\\admin", "b", true)]
    [InlineData("admin", "B", false)]
    [InlineData("nobody", "b", false)]
    public void Sign_in_takes_a_host_user_by_password_and_returns_to_the_page_asked_for(string user, string password, bool accepted)
    {
      var browser = new Browser(site);
      browser.Get("Login.aspx?returnUrl=" + WebUtility.UrlEncode(Root + "Cleanup.aspx"));
      // "admin" and "sitecore\admin" are both accepted, while "B" shows the password check is
      // case-sensitive.
      Page signIn = browser.Post("Login.aspx?returnUrl=" + WebUtility.UrlEncode(Root + "Cleanup.aspx"), "txtUserName", user, "txtPassword", password, "btnLogin", "Sign in");

      // A good sign-in redirects to the returnUrl. A bad one does not redirect (Location null) and
      // shows the error text instead.
      Assert.Equal(accepted ? Root + "Cleanup.aspx" : null, signIn.Location);
      Assert.Equal(accepted, !signIn.Text.Contains("The user name or the password is wrong."));
      // The session is tested afterwards: a signed-in browser gets 200 for the step page, the
      // others get the login redirect.
      Assert.Equal(accepted ? HttpStatusCode.OK : HttpStatusCode.Found, browser.Get("Cleanup.aspx").Status);
    }

    [Fact]
    public void Select_databases_lists_each_database_with_its_type_and_state()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");

      // Each description is name, state and type, then the selected data value only where the row
      // has one. Rows without it (the content databases here) end at the type.
      Assert.Equal(new[]
        {
          "master NotConverted Content",
          "live Converted Content",
          "content Converted Content",
          "archive NotConverted Archive archive",
          "recyclebin NotConverted Archive recyclebin",
          "security NotConverted Security sitecore",
          "sqlserver NotConverted Content",
          "oracle NotConverted Content"
        }, Rows(browser.Get("SelectDatabases.aspx")).Select(r => r.Description));
    }

    [Theory]
    [InlineData("rbnAutomaticConversion", "AutomaticRun.aspx")]
    [InlineData("rbnManualConversion", "Main.aspx")]
    public void Next_keeps_the_choices_and_mode_and_goes_to_the_automatic_run_or_the_manual_menu(string mode, string next)
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");

      // With liveSelected false every row but live and content is checked; the mode picks the
      // radio button.
      Page page = Select(browser, false, mode);

      // The Next button redirects by mode: automatic to AutomaticRun.aspx, manual to Main.aspx.
      Assert.Equal(Root + next, page.Location);
      Page again = browser.Get("SelectDatabases.aspx");
      // Reading the page again shows the same checked rows, so the choice was stored rather than
      // only echoed.
      Assert.Equal(new[] { "master", "archive", "recyclebin", "security", "sqlserver", "oracle" }, Rows(again).Where(r => r.Selected).Select(r => r.Name));
      // The chosen conversion radio button is rendered checked on the next visit.
      Assert.Matches("<input value=\"" + mode + "\"[^>]*checked=\"checked\"", again.Body);
      Assert.Equal(HttpStatusCode.OK, browser.Get(next).Status);
    }

    [Fact]
    public void The_manual_menu_links_each_step_page()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "Main.aspx");

      // The links are compared in page order, so adding or moving a step link changes this list.
      Assert.Equal(new[] { "ConvertStructure", "TransferArchives", "ConvertSecurityPage", "UpdateFields", "ConvertMediaLinks", "ConvertMasters", "MoveFieldTypes",
          "TransferHtmlEditorProfiles", "VirtualItemIDs", "InstallUpdatePackage", "Cleanup", "CreateDump", "FillFieldsInformation" },
        Regex.Matches(browser.Get("Main.aspx").Body, "href=\"(\\w+)\\.aspx\"").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    // Content steps take the selected content databases that hold the standard template (or are not converted yet).
    [Theory]
    [InlineData(true, "UpdateFields.aspx", "live content")]
    [InlineData(false, "UpdateFields.aspx", "There is nothing to do")]
    [InlineData(true, "ConvertMasters.aspx", "master live content")]
    [InlineData(true, "ConvertStructure.aspx", "master archive recyclebin security sqlserver oracle")]
    [InlineData(true, "TransferArchives.aspx", "archive recyclebin")]
    public void Each_step_page_lists_its_databases_or_says_there_is_nothing_to_do(bool liveSelected, string step, string expected)
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      Select(browser, liveSelected, "rbnManualConversion");

      Page page = browser.Get(step);

      // Without Singleline, "." stops at a line end, so each "Database names" or "Back to" label
      // is cut together with the rest of its line. The database names are then looked for in what
      // remains.
      Assert.Contains(expected, Regex.Replace(page.Text, "(Database names|Back to).*", string.Empty));
    }

    [Theory]
    [InlineData("CreateDump.aspx", "txtItemPath", "/sitecore/system/Field types")]
    [InlineData("FillFieldsInformation.aspx", null, null)]
    public void A_dump_page_writes_the_item_dump_of_a_subtree_to_a_file(string tool, string pathBox, string path)
    {
      var browser = new Browser(site);
      browser.SignIn(Root + tool);
      // The dump file is pre-filled with 100 lines, far longer than the real dump. An exact line
      // match afterwards shows the page replaces the file rather than writing over its start.
      string file = Path.Combine(Site.Folder, "site/App_Data/" + tool + ".txt");
      File.WriteAllText(file, string.Concat(Enumerable.Repeat("a longer earlier run\n", 100)));
      browser.Get(tool);

      // The form is posted with database core and the dump path; FillFieldsInformation has no path
      // box, so a dummy "none" field with an empty value is sent in its place. Both tools must
      // then write the same five lines.
      Page page = browser.Post(tool, "lstDatabase", "core", "txtFileName", "/App_Data/" + tool + ".txt", pathBox ?? "none", path ?? "", "btnGo", "Create");

      Assert.Contains("Done.", page.Text);
      string[] lines = File.ReadAllLines(file);
      Assert.Equal(new[]
        {
          "{5AE88BB3-4D8C-440E-981E-55C871231F89} name Field+types",
          "{5AE88BB3-4D8C-440E-981E-55C871231F89} template {A87A00B1-E6DB-45AB-8B54-636FEC3B5523}",
          "{438A0B8F-260D-43FB-B325-1D68428193B2} name Single-Line+Text",
          "{438A0B8F-260D-43FB-B325-1D68428193B2} template {D567FEAE-F8E9-4890-9D97-6CCEA5329242}",
          "{438A0B8F-260D-43FB-B325-1D68428193B2} {9FA75BF4-5D1F-4D9A-8C06-4E1CC6A3E0B2} Sitecore.Web.UI.HtmlControls.Edit%2c+Sitecore.Kernel"
        }, lines);
    }

    // Posts the selection page: every listed database selected with the type it has, except the converted ones (live,
    // content) unless asked.
    private static Page Select(Browser browser, bool liveSelected, string mode)
    {
      // live and content are excluded unless liveSelected, e.g. liveSelected false selects master,
      // archive, recyclebin, security, sqlserver and oracle.
      return Select(browser, name => (name != "live" && name != "content") || liveSelected, mode);
    }

    // Posts the selection page: the databases named selected, each with the type it has.
    internal static Page Select(Browser browser, System.Func<string, bool> selected, string mode)
    {
      // Reads the current rows first so each row's type and data can be posted back unchanged.
      Row[] rows = Rows(browser.Get("SelectDatabases.aspx"));
      var values = new System.Collections.Generic.List<string>();
      for (int i = 0; i < rows.Length; i++)
      {
        // Repeater control names for row i, e.g. row 3 gives "rptDatabases$ctl03$cbSelected".
        string prefix = "rptDatabases$ctl0" + i + "$";
        if (selected(rows[i].Name))
          values.AddRange(new[] { prefix + "cbSelected", "on" });
        // A row without a data list posts an empty lstData value.
        values.AddRange(new[] { prefix + "lstType", rows[i].Type, prefix + "lstData", rows[i].Data ?? "" });
      }
      // The conversion radio group and the Next button, whose name and value make the page handle
      // the post as a click on Next.
      values.AddRange(new[] { "conversion", mode, "btnNext", "Next" });
      return browser.Post("SelectDatabases.aspx", values.ToArray());
    }

    internal static Row[] Rows(Page page)
    {
      // Singleline lets a row span lines, and the lazy ".*?" keeps each match to one row. Skip(1)
      // drops the header row.
      return Regex.Matches(page.Body, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1).Select(m => new Row(m.Groups[1].Value)).ToArray();
    }

    internal class Row
    {
      public readonly string Name, State, Type, Data;
      public readonly bool Selected;

      public Row(string html)
      {
        // Name is the text inside the lblDatabaseName element; State is the first cell holding a
        // single word.
        Name = Regex.Match(html, "lblDatabaseName[^>]*>([^<]*)").Groups[1].Value;
        State = Regex.Match(html, "<td>(\\w+)</td>").Groups[1].Value;
        // Type and Data take the option marked selected in their dropdowns. A row with no selected
        // data option gets Data null.
        Type = Regex.Match(html, "lstType.*?selected=\"selected\" value=\"(\\w+)\"", RegexOptions.Singleline).Groups[1].Value;
        Match data = Regex.Match(html, "lstData.*?selected=\"selected\" value=\"(\\w+)\"", RegexOptions.Singleline);
        Data = data.Success ? data.Groups[1].Value : null;
        // The checked attribute may come before or after the cbSelected name in the input tag, so
        // both orders are matched.
        Selected = Regex.IsMatch(html, "cbSelected\"[^>]*checked=\"checked\"|checked=\"checked\"[^>]*cbSelected");
      }

      public string Description
      {
        // A null Data concatenates as empty, and Trim removes the trailing space it leaves, e.g.
        // "master NotConverted Content".
        get { return (Name + " " + State + " " + Type + " " + Data).Trim(); }
      }
    }
  }
}
