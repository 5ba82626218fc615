/*
 * Tests one post-step run against the site's master and core databases. PostStepRun fills the
 * site, lets a caller change it, runs the post step and keeps only the log text that run added. As
 * a class fixture it is built once and shared by every test in PostStepTests, which then only read
 * items, archive rows, role rows and property keys. The databases collection stops these tests
 * from running alongside FailingSlideshowTests, which refills the same databases.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Xunit;

namespace UPT_poststeps.Tests
{
  /// <summary>The example's intranet site (master and core of App.config), after one RunPostStep as the host runs it.</summary>
  public class PostStepRun
  {
    /// <summary>
    /// The fixture's own run prepares nothing, so Log holds what a plain run wrote.
    /// </summary>
    public PostStepRun()
    {
      Log = Run(() => { });
    }

    public string Log { get; }

    /// <summary>Fills the site, lets prepare change it, runs RunPostStep as the host does and gives what this run logged.</summary>
    public static string Run(System.Action prepare)
    {
      // The old log's length marks where this run's output starts; with no log file yet it is
      // zero.
      string before = System.IO.File.Exists(Program.LogFile) ? Program.ReadLog() : string.Empty;
      Program.Fill();
      prepare();
      Program.RunPostStep();
      // Cutting off the earlier text relies on the log only growing; a shorter log would make
      // Substring throw.
      return Program.ReadLog().Substring(before.Length);
    }

    public static Database Master
    {
      get { return Factory.GetDatabase("master"); }
    }

    /// <summary>
    /// Runs sql on the named database and returns the first column of each row as text, in the
    /// order the query yields them.
    /// </summary>
    public static List<string> Rows(string database, string sql)
    {
      var rows = new List<string>();
      using (var connection = new SQLiteConnection(Program.ConnectionString(database)))
      using (var command = new SQLiteCommand(sql, connection))
      {
        connection.Open();
        using (var reader = command.ExecuteReader())
          while (reader.Read())
            rows.Add(reader.GetString(0));
      }
      return rows;
    }
  }

  [Collection("databases")]
  public class PostStepTests : IClassFixture<PostStepRun>
  {
    /// <summary>
    /// Injected by xUnit, so every test here reads the same run and its log.
    /// </summary>
    private readonly PostStepRun run;

    public PostStepTests(PostStepRun run)
    {
      this.run = run;
    }

    private static Database Master
    {
      get { return PostStepRun.Master; }
    }

    [Theory]
    [InlineData("/sitecore/templates/Intranet/Document/Data/Body", "Rich Text")]
    [InlineData("/sitecore/templates/Intranet/Document/Data/Tags", "Treelist")]
    [InlineData("/sitecore/templates/Intranet/Intranet.Slideshow/Data/MediaRoot", "Droptree")]
    [InlineData("/sitecore/templates/Intranet/Document/Data/Summary", "Html")]
    [InlineData("/sitecore/templates/Modules/Event/Data/Audience", "Target Groups")]
    [InlineData("/sitecore/templates/Modules/Event/Data/Where", "Location")]
    [InlineData("/sitecore/templates/System/Templates/Template field/Data/Type", "Single-Line Text")]
    public void TemplateFieldTypesAreRenamed(string path, string type)
    {
      Assert.Equal(type, Master.GetItem(path)["Type"]);
    }

    [Fact]
    public void SlideshowImagesUnderTheOldRootMoveOthersAreCopiedAndTheOldItemsAreRecycled()
    {
      Item mediaRoot = Master.GetItem("/sitecore/media library/Intranet/Slideshows/Gallery");
      // sunrise keeps its ID because it was moved from under the old root, while logo gets a new
      // ID because it was copied from Images.
      Assert.Equal(Program.Sunrise, mediaRoot.Children["sunrise"].ID);
      Assert.NotEqual(Master.GetItem("/sitecore/media library/Images/logo").ID, mediaRoot.Children["logo"].ID);
      Assert.Null(Master.GetItem("/sitecore/content/Intranet/Home/News/Gallery/slideshow"));
      Assert.Null(Master.GetItem(Program.OldMediaRoot));
      string slideshow = "/sitecore/content/Intranet/Home/News/Gallery/slideshow";
      // Sorted original locations in the archive show that the slideshow, its three pictures, the
      // old root and its Gallery folder were recycled rather than deleted outright.
      Assert.Equal(new[] { slideshow, slideshow + "/Picture 1", slideshow + "/Picture 2", slideshow + "/Picture 3", "/sitecore/media library/Slideshow images",
        "/sitecore/media library/Slideshow images/Gallery" }, PostStepRun.Rows("master", "SELECT OriginalLocation FROM Archive ORDER BY 1"));
    }

    [Fact]
    public void SlideshowDefaultsOfTheBranchAreResetAndTheStandardMaxWidthIs490()
    {
      Item branch = Master.GetItem("/sitecore/templates/Branches/Intranet/Intranet.Slideshow/$name");
      // With standard and default values disallowed, GetValue gives only the branch item's own
      // value, so null means reset while Value still falls back to 490.
      Assert.Null(branch.Fields[Program.MaxWidth.ToString()].GetValue(false, false));
      Assert.Equal("490", branch.Fields[Program.MaxWidth.ToString()].Value);
      Assert.Equal("5", branch.Fields[Program.Duration.ToString()].GetValue(false, false));
    }

    [Fact]
    public void EmployeeIsNoLongerAMemberOfPageEditorOnly()
    {
      // After the run, extranet\Manager is the only member role left.
      Assert.Equal(new[] { @"extranet\Manager" }, PostStepRun.Rows("core", "SELECT MemberRoleName FROM RolesInRoles"));
    }

    [Fact]
    public void PortalPropertyKeysNameTheUserInItsDomainExtranetFirst()
    {
      // ghost keeps its old key form because its domain can't be found, which matches the error
      // the log test expects.
      Assert.Equal(new[] { "Portal.Theme", @"PortalPersonalization_1A2B3C4D_1111_2222_3333_444455556666/extranet\john/FrameworkPersonalizationData",
        @"extranet_extranet\ann_Portal.Layout", "ghost_ABCDEF01_1111_2222_3333_444455556666_Portal.Layout", @"sitecore_sitecore\mary_Portal.Layout" },
        Master.DataManager.GetPropertyKeys(string.Empty));
      // The renamed key still holds the value written under mary's old key.
      Assert.Equal("value of mary_ABCDEF01_1111_2222_3333_444455556666_Portal.Layout", Master.DataManager.GetProperty(@"sitecore_sitecore\mary_Portal.Layout"));
    }

    [Theory]
    [InlineData("Type field of [/sitecore/templates/Intranet/Document/Data/Body] template item was changed: 'html' to 'Rich Text'.")]
    [InlineData("Item sunrise has been moved")]
    [InlineData("Old root for slideshow images /sitecore/media library/Slideshow images is deleted.")]
    [InlineData("ERROR Can't retrieve user domain for 'ghost'")]
    public void TheUpdateLogListsTheChanges(string line)
    {
      // Each line only needs to appear somewhere in this run's log, in any order.
      Assert.Contains(line, run.Log);
    }
  }
}
