/*
 * Runs the security transfer, the security field conversion and the security cleanup through their
 * pages, then checks what they wrote. Each test signs in, selects databases with
 * PagesTests.Select, converts their structure first, posts the step's form and follows the iframe
 * the answer shows to read the step's output text. Results are read through Factory's "content"
 * database and by SQL on the site's core.db file. Every test calls site.Reset in a finally block,
 * so the shared site returns to its starting data even after a failed assertion.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Sitecore.Configuration;
using Sitecore.Data;
using Xunit;

namespace Sitecore.V6DBConversion.Tests
{
  /// <summary>
  /// The security page and the security cleanup as a user runs them, on the stand-in site's 5.x security database
  /// (accounts.sql; its structure converted first) and the 5.x security values of "content" (converted-content.sql),
  /// read back through the stand-in and from core's tables.
  /// </summary>
  [Collection("site")]
  public class SecurityTests
  {
    private const string Root = "/sitecore/admin/upgrade/";
    private static readonly ID Home = ID.Parse("{16000000-0000-0000-0000-000000000003}");
    private static readonly ID Templates = ID.Parse("{16000000-0000-0000-0000-000000000005}");
    private static readonly ID StandardTemplate = ID.Parse("{0FCAA99B-795D-4478-B062-E0ECBD8C8008}");
    /// <summary>
    /// The Home security value the conversion must write for the resolvable accounts. The
    /// conversion test expects it followed by a rule for an unresolved account, and the cleanup
    /// test expects exactly this value once that rule is removed.
    /// </summary>
    private const string HomeRules = "ar|sitecore\\Editors|pe|+item:read|-item:write|pd|+item:read|-item:write|au|sitecore\\jdoe|pe|+item:read|+item:write|pd|+item:read|+item:write|";
    private readonly Site site;

    public SecurityTests(Site site)
    {
      this.site = site;
      // Points the AppDomain's DataDirectory at the site's App_Data, so any connection string that
      // uses |DataDirectory| resolves to the site's database files.
      AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Site.Folder, "site/App_Data/"));
    }

    [Fact]
    public void Transfer_accounts_makes_the_users_roles_memberships_and_profiles_of_the_domain()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      try
      {
        // Only the security database is selected, so the structure conversion and the account
        // transfer work on it alone.
        PagesTests.Select(browser, name => name == "security", "rbnManualConversion");
        // The action request runs the structure conversion directly; the security page lists the
        // database only after it has run.
        browser.Get("ConvertStructure.aspx?action=Convert");
        Assert.Contains("security (domain sitecore)", browser.Get("ConvertSecurityPage.aspx").Text);

        // Checks the first security database in the list, along with the option to add the client
        // user role, then clicks Transfer accounts and reads the frame's run log.
        string run = Frame(browser, browser.Post("ConvertSecurityPage.aspx", "cblSecurityDatabases$0", "security", "cbAddClientUserRole", "on", "btnConvertAccounts", "Transfer accounts"));

        Assert.Contains("Adding field 'Department' to the 'user' template.", run);
        // the user whose creation failed is reported and left: two users created
        Assert.Matches("Smith, John ' Admin: False ##Error: User creation failed\\.[^#]*Creating ' sitecore\\\\editor", run);
        Assert.Equal(2, Regex.Matches(run, "User created\\.").Count);
        Assert.EndsWith("Done. ", run);
        // One sorted column: "user: roles" lines, built by joining users to their roles ordered by
        // name, then "member in target" role nesting, then roles named like "%Guests".
        Assert.Equal(new[]
          {
            "sitecore\\Authors in sitecore\\Editors",
            "sitecore\\Guests",
            "sitecore\\editor: sitecore\\Editors, sitecore\\Sitecore Client Users",
            "sitecore\\jdoe: sitecore\\Authors, sitecore\\Sitecore Client Users"
          }, Core("SELECT UserName || ': ' || GROUP_CONCAT(RoleName, ', ') FROM (SELECT u.UserName, r.RoleName FROM aspnet_Users u JOIN aspnet_UsersInRoles ur ON ur.UserId = u.UserId " +
            "JOIN aspnet_Roles r ON r.RoleId = ur.RoleId ORDER BY u.UserName, r.RoleName) GROUP BY UserName " +
            "UNION ALL SELECT MemberRoleName || ' in ' || TargetRoleName FROM RolesInRoles UNION ALL SELECT RoleName FROM aspnet_Roles WHERE RoleName LIKE '%Guests' ORDER BY 1"));
        // Indexing [0] fails the test if the user has no profile row.
        string profile = Core("SELECT p.PropertyValuesString FROM aspnet_Profile p JOIN aspnet_Users u ON u.UserId = p.UserId WHERE u.UserName = 'sitecore\\jdoe'")[0];
        Assert.Contains("jdoe@example.com", profile);
        Assert.Contains("John Doe", profile);
        Assert.Contains("Department=Sales", profile);
        Assert.Contains("Theme=Dark", profile);
        // The query for that item ID yields one row, its name followed by its shared field value.
        Assert.Equal(new[] { "Department text" }, Core("SELECT i.Name || ' ' || f.Value FROM Items i JOIN SharedFields f ON f.ItemId = i.ID WHERE i.ID = '16956e41-2adc-47e9-b6ab-f521171edca2'"));
        // a user with a blank 5.x password signs in with the name as password
        Assert.Equal(Root + "Main.aspx", SignIn("editor", "editor").Location);
      }
      finally
      {
        site.Reset();
      }
    }

    [Fact]
    public void Convert_security_field_writes_access_rules_and_leaves_converted_values()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      try
      {
        // The content database is selected as well, since the field conversion runs on content
        // databases.
        PagesTests.Select(browser, name => name == "security" || name == "content", "rbnManualConversion");
        browser.Get("ConvertStructure.aspx?action=Convert");
        browser.Get("ConvertSecurityPage.aspx");

        string run = Frame(browser, browser.Post("ConvertSecurityPage.aspx", "cblContentDatabases$0", "content", "btnConvertSecurityField", "Convert security field"));

        // Two items of content have their security field rewritten.
        Assert.Contains("Database 'content' 2 items changed. Done.", run);
        // Home keeps the HomeRules rules plus a rule for an account that could not be resolved;
        // the standard template's InheritSecurity field ends up empty.
        Assert.Equal(new[]
          {
            HomeRules + "ar|unresolved\\{BBC74735-B08F-43AF-BE1D-1EBACBE901DC}|pe|+item:read|pd|+item:read|",
            "ar|Everyone|pe|-item:inherit|", "", "ar|sitecore\\Editors|pe|+item:read|"
          }, new[] { Security(Home), Security(StandardTemplate), Content.GetItem(StandardTemplate)[FieldIDs.InheritSecurity], Security(Templates) });
        // A second run straight through the action URL changes no items, so values already
        // converted are left as they are.
        Assert.Contains("Database 'content' 0 items changed.", browser.Get("ConvertSecurityPage.aspx?action=ConvertSecurityField&db=content").Text);
      }
      finally
      {
        site.Reset();
      }
    }

    [Fact]
    public void Cleanup_security_removes_the_rules_of_temporary_accounts()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      try
      {
        PagesTests.Select(browser, name => name == "security" || name == "content", "rbnManualConversion");
        browser.Get("ConvertStructure.aspx?action=Convert");
        // The field conversion is run by its action URL so that the cleanup has converted values
        // to work on.
        browser.Get("ConvertSecurityPage.aspx?action=ConvertSecurityField&db=content");
        browser.Get("Cleanup.aspx");

        string run = Frame(browser, browser.Post("Cleanup.aspx", "cblDatabases2$0", "content", "btnCleanSecurity", "Clean up security"));

        Assert.Contains("Processing database 'content' 1 field was changed Done.", run);
        // Cleanup drops the unresolved account's rule from Home and leaves the other rules.
        Assert.Equal(HomeRules, Security(Home));
      }
      finally
      {
        site.Reset();
      }
    }

    // Follows the frame the page shows to its ?action= request and gives its text.
    private static string Frame(Browser browser, Page page)
    {
      return browser.Get(FrameSource(page)).Text;
    }

    // The ?action= request of the frame the page shows.
    internal static string FrameSource(Page page)
    {
      // Captures the iframe src after Root, and HtmlDecode turns entities such as &amp; back into
      // plain characters before the URL is requested.
      string src = WebUtility.HtmlDecode(Regex.Match(page.Body, "<iframe src='[^']*" + Root + "([^']*)'").Groups[1].Value);
      // Fails the test here when the page shows no iframe, rather than requesting an empty
      // address.
      Assert.NotEmpty(src);
      return src;
    }

    private Page SignIn(string user, string password)
    {
      var browser = new Browser(site);
      browser.Get("Login.aspx?returnUrl=" + WebUtility.UrlEncode(Root + "Main.aspx"));
      return browser.Post("Login.aspx?returnUrl=" + WebUtility.UrlEncode(Root + "Main.aspx"), "txtUserName", user, "txtPassword", password, "btnLogin", "Sign in");
    }

    private static Database Content
    {
      get { return Factory.GetDatabase("content"); }
    }

    private static string Security(ID item)
    {
      return Content.GetItem(item)[FieldIDs.Security];
    }

    // The rows of core's tables (IDs as text).
    private static List<string> Core(string sql)
    {
      var rows = new List<string>();
      using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Site.Folder, "site/App_Data/core.db")))
      using (var command = new SQLiteCommand(sql, connection))
      {
        connection.Open();
        using (var reader = command.ExecuteReader())
          while (reader.Read())
            rows.Add(Convert.ToString(reader.GetValue(0)));
      }
      return rows;
    }
  }
}
