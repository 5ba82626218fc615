/*
 * Tests the content conversion steps by fetching each step's page as a signed-in visitor and
 * asserting on the text the step writes. Each test then reads the resulting items back through the
 * Sitecore API in this process, or directly from the site's SQLite file. A few tests first change
 * core so that a step meets a conflict. The archive tests rebuild the databases with the archive
 * database before running. Every test leaves the databases to be rebuilt by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Archiving;
using Sitecore.Data.Items;
using Xunit;

namespace Sitecore.V6DBConversion.Tests
{
  /// <summary>
  /// The content steps from their pages on the site's converted databases (databases.sh: content, and archive when asked),
  /// their results read back through the stand-in (App.config names the same files); the databases are made anew after each.
  /// </summary>
  [Collection("site")]
  public class StepsTests : IDisposable
  {
    private const string Root = "/sitecore/admin/upgrade/";
    private const string Profiles = "/sitecore/system/Settings/Html Editor Profiles";
    /// <summary>
    /// The site's App_Data folder, which holds the database files the tests read and the dump files
    /// the pages write.
    /// </summary>
    private static readonly string Data = Path.Combine(Site.Folder, "site/App_Data/");
    private readonly Site site;

    public StepsTests(Site site)
    {
      this.site = site;
      // Set before any Factory database is opened, so the in-process Sitecore API and the site
      // work on the same files.
      AppDomain.CurrentDomain.SetData("DataDirectory", Data);
    }

    public void Dispose()
    {
      site.Reset();
    }

    private static Database Content
    {
      get { return Factory.GetDatabase("content"); }
    }

    private static Database Core
    {
      get { return Factory.GetDatabase("core"); }
    }

    // An ID of databases/converted-content.sql.
    private static ID Id(string end)
    {
      // end must be two hex digits to fill the 32-digit GUID; Id("03") gives
      // {16000000-0000-0000-0000-000000000003}.
      return ID.Parse("{16000000-0000-0000-0000-0000000000" + end + "}");
    }

    // The text a step's page writes for that query, signed in; without errors unless they are expected.
    private string Run(string query, bool errors = false)
    {
      // A fresh Browser per call means a fresh session, signed in with Main.aspx as the return
      // URL.
      var browser = new Browser(site);
      browser.SignIn(Root + "Main.aspx");
      // The query is a step page with action and db parameters; its response is the step's
      // progress text.
      string text = browser.Get(query).Text;
      if (!errors)
        Assert.DoesNotContain("##Error", text);
      return text;
    }

    [Fact]
    public void Update_fields_gives_devices_uids_maps_obsolete_masters_and_profile_sources_and_moves_template_layouts()
    {
      string run = Run("UpdateFields.aspx?action=UpdateFields&db=content");

      Assert.Contains("1 layout assignment was moved to Standard Values 'Layout' field: 1 value was changed 'Master' field: 1 value was changed " +
        "'Masters' field: 1 value was changed 'Source' field: 1 value was changed Done.", run);
      // The standard values item is found by its fixed child name under the template.
      Item home = Content.GetItem(Id("03")), template = Content.GetItem(Id("20")), standardValues = template.Children["__Standard Values"];
      // The uid is generated, so only its braced 36-character shape is matched.
      Assert.Matches("<r id=\"\\{16000000-0000-0000-0000-000000000041\\}\" ph=\"main\" uid=\"\\{[0-9A-F-]{36}\\}\" />", home[FieldIDs.LayoutField]);
      Assert.Equal(TemplateIDs.Folder, home.InnerData.Definition.MasterID);
      Assert.Equal("{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}|{16000000-0000-0000-0000-000000000007}", home[FieldIDs.Branches]);
      Assert.Equal(Profiles + "/Rich Text Medium", Content.GetItem(Id("22"))[TemplateFieldIDs.Source]);
      // The template's standard values field now points at its __Standard Values child, and the
      // template's own layout field is emptied because the layout moved there.
      Assert.Equal(new[] { standardValues.ID.ToString(), "" }, new[] { template[FieldIDs.StandardValues], template[FieldIDs.LayoutField] });
      Assert.StartsWith("<r><d id=", standardValues[FieldIDs.LayoutField]);
    }

    // Link fields: the link's own path is converted (it was the whole XML).
    [Fact]
    public void Convert_media_links_gives_media_their_short_ids_and_items_dynamic_links_in_rich_text_link_and_image_fields()
    {
      string run = Run("ConvertMediaLinks.aspx?action=ConvertLinks&db=content");

      Assert.Contains("Html fields updated: 1", run);
      Item home = Content.GetItem(Id("03"));
      // The media and link URLs carry the item IDs as 32 hex digits, without braces or dashes.
      string media = "~/media/16000000000000000000000000000014.ashx", link = "~/link.aspx?_id=16000000000000000000000000000004&";
      Assert.Equal("<p><img src=\"" + media + "\"><a href=\"" + link + "_z=z\">About</a></p>", home[Id("22")]);
      // The link ends with '&', so inside the XML of a link field the next parameter reads
      // "&amp;_z=z".
      Assert.Equal("<link linktype=\"internal\" url=\"" + link + "amp;_z=z\" />", home[Id("23")]);
      Assert.Equal("<image src=\"" + media + "?w=80\" />", home[Id("24")]);
    }

    [Fact]
    public void Convert_masters_makes_each_master_a_branch_template_of_its_id_and_recycles_obsolete_ones()
    {
      string run = Run("ConvertMasters.aspx?action=ConvertMasters&db=content");

      Assert.Contains("Master '/sitecore/masters/Folder' is replaced by a template: recycled Master '/sitecore/masters/News' converted to " +
        "branch template '/sitecore/templates/Branches/News' 1 master was converted to branch templates Done.", run);
      Item branch = Content.GetItem("/sitecore/templates/Branches/News"), instance = branch.Children["$name"];
      // The branch template keeps the master's ID, and its $name child is an instance of the
      // template.
      Assert.Equal(new[] { Id("07"), TemplateIDs.BranchTemplate, Id("20") }, new[] { branch.ID, branch.TemplateID, instance.TemplateID });
      Assert.Equal("News text", instance[Id("22")]);
      Assert.NotNull(instance.Children["Images"]);
      // The whole masters root is gone once its masters are converted or recycled.
      Assert.Null(Content.GetItem("/sitecore/masters"));
    }

    [Fact]
    public void Move_field_types_merges_known_ones_into_core_copies_custom_ones_to_user_defined_and_recycles_them()
    {
      string run = Run("MoveFieldTypes.aspx?action=MoveFieldTypes&db=content");

      // Text leaves entities encoded, so the quotes in this message only match after HtmlDecode.
      Assert.Contains("value of the field '' has been changed from 'Sitecore.Web.UI.HtmlControls.Edit, Sitecore.Kernel' to 'Custom.Edit, Custom'", WebUtility.HtmlDecode(run));
      Assert.Contains("Summary Field types count 2 Field types copied 1 Errors 0 Messages 1", run);
      ID control = ID.Parse("{9FA75BF4-5D1F-4D9A-8C06-4E1CC6A3E0B2}");
      Assert.Equal("Custom.Edit, Custom", Core.GetItem("/sitecore/system/Field types/Single-Line Text")[control]);
      Item copied = Core.GetItem("/sitecore/system/Field types/User Defined/Color + Alpha");
      // The custom type is copied with its ID and control value but without children.
      Assert.Equal(new object[] { Id("0a"), "Custom.ColorPicker, Custom", 0 }, new object[] { copied.ID, copied[control], copied.Children.Count });
      // The field types folder no longer exists in content.
      Assert.Null(Content.GetItem("/sitecore/system/Field types"));
    }

    // A custom field type whose name core has under another ID is reported and kept.
    [Fact]
    public void Move_field_types_keeps_a_custom_one_whose_name_core_has_under_another_id()
    {
      // Creates a core item with the same name but a newly generated ID, so the step meets a name
      // clash.
      Core.GetItem("/sitecore/system/Field types").Add("Color + Alpha", new TemplateID(TemplateIDs.TemplateFieldType));

      // Errors are expected here, so Run does not assert their absence.
      string run = Run("MoveFieldTypes.aspx?action=MoveFieldTypes&db=content", true);

      Assert.Contains("Field type presents but with different id", run);
      // The clashing field type is still in content.
      Assert.NotNull(Content.GetItem(Id("0a")));
    }

    // The merge copies a value of a field the core item lacks (it failed on the field's name).
    [Fact]
    public void Transfer_html_editor_profiles_renames_merges_copies_custom_ones_to_core_and_recycles_them()
    {
      string run = Run("TransferHtmlEditorProfiles.aspx?action=MoveProfiles&db=content");

      Assert.Contains("Profile 'Rich Text Default' has been renamed to 'Rich Text Medium' Moving changes from 'Rich Text Medium' profile " +
        "Profile ' Default ' was skipped as CuteEditor profile Copying ' My Profile ' profile. Deleting profiles root", run);
      Assert.Equal("/custom.png", Core.GetItem(Id("51"))[FieldIDs.Icon]);
      Item copied = Core.GetItem(Profiles + "/My Profile"), button = copied.Children["Spell"];
      Assert.Equal(new[] { "SpellCheck", "/sitecore/shell/RadControls/Editor/Skins/Monochrome/Buttons/spell.png" }, new[] { button[Id("27")], button[FieldIDs.Icon] });
      Assert.NotNull(copied.Children["WebEdit Buttons"]);
      Assert.Null(Core.GetItem(Profiles + "/Default"));
      Assert.Null(Content.GetItem(Profiles));
    }

    // A profile whose ID core holds for another item is reported and kept.
    [Fact]
    public void Transfer_html_editor_profiles_keeps_a_profile_that_could_not_be_copied()
    {
      // Occupies the profile's ID in core with an unrelated item, so copying the profile under
      // that ID fails.
      Sitecore.Data.Managers.ItemManager.AddFromTemplate("Other", TemplateIDs.Folder, Core.GetItem("/sitecore"), Id("0e"));

      string run = Run("TransferHtmlEditorProfiles.aspx?action=MoveProfiles&db=content", true);

      Assert.Contains("Failed to copy an Html Editor profile. Profile name is 'My Profile'", WebUtility.HtmlDecode(run));
      Assert.NotNull(Content.GetItem(Id("0e")));
    }

    [Fact]
    public void Remove_profiles_recycles_the_profiles_of_the_databases_but_core()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      // Selects only content, with the manual conversion option.
      PagesTests.Select(browser, name => name == "content", "rbnManualConversion");
      // The GET puts the profiles page's form into Last before posting it.
      browser.Get("TransferHtmlEditorProfiles.aspx");

      browser.Post("TransferHtmlEditorProfiles.aspx", "lstDatabases", "content", "btnRemove", "Remove profiles");

      Assert.Null(Content.GetItem(Profiles));
      Assert.NotNull(Core.GetItem(Profiles));
    }

    [Fact]
    public void Convert_virtual_item_ids_gives_the_proxys_items_shadows_and_points_references_at_them()
    {
      string run = Run("VirtualItemIDs.aspx?action=UpdateProxies&db=content");

      Assert.Contains("Virtual items: 2; item references changed: 1; field values changed: 1 Done.", run);
      // Shadow items are read straight from the Shadows table of content.db, mapping each target
      // item's ID to its shadow's ID.
      var shadows = new Dictionary<ID, ID>();
      using (var connection = new SQLiteConnection("Data Source=" + Data + "content.db"))
      using (var command = new SQLiteCommand("SELECT [TargetID], [ID] FROM [Shadows]", connection))
      {
        connection.Open();
        using (var reader = command.ExecuteReader())
          while (reader.Read())
            shadows[new ID(reader.GetGuid(0))] = new ID(reader.GetGuid(1));
      }
      Item note = Content.GetItem(Id("15"));
      // Sorting by string gives a stable order to compare the two target IDs against.
      Assert.Equal(new[] { Id("03"), Id("04") }, shadows.Keys.OrderBy(id => id.ToString()));
      Assert.Equal(shadows[Id("03")], note.ParentID);
      Assert.Equal("<link linktype=\"internal\" id=\"" + shadows[Id("04")] + "\" />", note[Id("23")]);
    }

    // The converted archive database's entries transferred from its page, "oldmaster" mapped to live; the run's text.
    private string TransferArchives(params string[] options)
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "SelectDatabases.aspx");
      PagesTests.Select(browser, name => name == "archive", "rbnManualConversion");
      browser.Get("TransferArchives.aspx");
      // Fields posted: the archive database checked, its "oldmaster" name mapped to live, any
      // extra options, and the Transfer button.
      Page form = browser.Post("TransferArchives.aspx", new[] { "cblDatabases$0", "archive", "originalDatabase1", "oldmaster", "lstTargetDatabase1", "live" }
        .Concat(options).Concat(new[] { "btnConvert", "Transfer" }).ToArray());
      // The response holds an iframe whose src runs the transfer. The part after /upgrade/ is
      // HTML-decoded, because attribute values encode '&', and then fetched relative to the
      // upgrade folder.
      return browser.Get(WebUtility.HtmlDecode(Regex.Match(form.Body, "<iframe src='[^']*/upgrade/([^']*)'").Groups[1].Value)).Text;
    }

    // "Live" in an entry finds the archive of live (archives were looked up as typed); "oldmaster" is mapped to live.
    [Fact]
    public void Transfer_archives_pastes_the_entries_into_their_databases_and_archives_them_there()
    {
      // Rebuilds the databases with the archive database converted, which this test needs. Dispose
      // rebuilds the default set afterwards.
      site.Reset("archive");

      string run = TransferArchives("cbDeleteConverted", "on");

      Assert.Contains("Parsing archive item '/sitecore/content/Old event' Parsing archive item '/sitecore/content/Old news' Done.", run);
      Assert.DoesNotContain("##Error", run);
      Database live = Factory.GetDatabase("live");
      // Each of the two archived items has exactly one entry in live's archive.
      foreach (string id in new[] { "20", "22" })
        Assert.Single(ArchiveManager.GetArchive("archive", live).GetEntries(new ArchiveQuery { ItemId = ID.Parse("{16A00000-0000-0000-0000-0000000000" + id + "}") }, 0, 10));
      // After the items are archived in live, only these two children are left under live's
      // /sitecore.
      Assert.Equal(new[] { "Folder", "templates" }, live.GetItem("/sitecore").Children.Select(item => item.Name));
      // cbDeleteConverted removed the transferred items from the archive database.
      Assert.False(Factory.GetDatabase("archive").GetItem("/sitecore/content").HasChildren);
    }

    // Entries transferred without being deleted are found in the archive of the database they are mapped to, and skipped.
    [Fact]
    public void Transfer_archives_again_skips_the_entries_already_in_the_mapped_archive()
    {
      site.Reset("archive");
      // A first transfer without the delete option leaves the entries in place for the second run.
      TransferArchives();

      string run = TransferArchives();

      Assert.DoesNotContain("Parsing archive item", run);
      Assert.DoesNotContain("##Error", run);
      foreach (string id in new[] { "20", "22" })
        Assert.Single(ArchiveManager.GetArchive("archive", Factory.GetDatabase("live")).GetEntries(new ArchiveQuery { ItemId = ID.Parse("{16A00000-0000-0000-0000-0000000000" + id + "}") }, 0, 10));
    }

    [Fact]
    public void Cleanup_masters_clears_master_ids_of_missing_items()
    {
      string run = Run("Cleanup.aspx?action=CleanupMasters&db=content");

      Assert.Contains("1 reference was removed", run);
      // The first item keeps its master ID; the second, whose master is missing, is set to
      // ID.Null.
      Assert.Equal(new[] { ID.Parse("{30235F43-6242-4107-87AB-5267E34EDF0C}"), ID.Null },
        new[] { Content.GetItem(Id("03")).InnerData.Definition.MasterID, Content.GetItem(Id("04")).InnerData.Definition.MasterID });
    }

    // Item names in a dump are read back URL-decoded, as its values are (they were written raw).
    [Fact]
    public void Dump_names_read_back_as_the_items_are_named()
    {
      var browser = new Browser(site);
      browser.SignIn(Root + "CreateDump.aspx");
      browser.Get("CreateDump.aspx");

      // txtFileName is relative to the site root, so the dump lands in App_Data as names.txt.
      browser.Post("CreateDump.aspx", "lstDatabase", "content", "txtFileName", "/App_Data/names.txt", "txtItemPath", "/sitecore/system/Field types", "btnGo", "Create");

      // Each dump line is "{id} key value". Lines whose second token is "name" give the rest,
      // rejoined and URL-decoded; for example, "Exclude+subitems" becomes "Exclude subitems".
      Assert.Equal(new[] { "Field types", "Color + Alpha", "Ribbon", "Single-Line Text" }, File.ReadAllLines(Data + "names.txt")
        .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(cut => cut[1] == "name")
        .Select(cut => WebUtility.UrlDecode(string.Join(" ", cut.Skip(2)))));
    }
  }
}
