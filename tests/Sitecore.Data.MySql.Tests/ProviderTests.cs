/*
 * Drives the data provider end to end against the fixture's databases, running each theory once
 * per provider type. It covers items and paths, fields and versions, templates and template
 * changes, properties, the publish queue, workflow lookup, transaction scopes and failing
 * commands. Most tests build their items with fresh IDs through the fixture's helpers, so tests
 * sharing a database don't meet each other's items; the template root is shared and created on
 * first use. Results are always checked by reading back through the provider.
 */
using System;
using System.Linq;
using Sitecore.Collections;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.MySql;
using Sitecore.Data.Items;
using Sitecore.Data.Templates;
using Sitecore.Globalization;
using Sitecore.Workflows;
using Xunit;
using static Sitecore.Data.MySql.Tests.MySqlDatabases;

namespace Sitecore.Data.MySql.Tests
{
  // Each job as the host's DataManager drives it, with the stored procedures (MySql5) and with their emulation (MySql4).
  [Collection("MySQL")]
  public class ProviderTests
  {
    /// <summary>
    /// Each theory below runs once with each type name; Provider turns the name into a provider and
    /// ConnectionString picks its database.
    /// </summary>
    public static readonly TheoryData<string> Providers = new TheoryData<string> { "MySql5DataProvider", "MySql4DataProvider" };

    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own CallContext.
    /// </summary>
    private readonly CallContext context = new CallContext();

    [Theory, MemberData(nameof(Providers))]
    public void Items(string providerType)
    {
      DataProvider provider = Provider(providerType);
      // Parentless, with a random template ID that no template item backs.
      ItemDefinition root = Create(provider, "items", ID.NewID, NoParent);
      ItemDefinition a = Create(provider, "a", ID.NewID, root);
      ItemDefinition b = Create(provider, "b", ID.NewID, root);
      Assert.Equal("a", a.Name);

      ItemChanges changes = new ItemChanges();
      ID template = ID.NewID, master = ID.NewID;
      // Name, template and master change together in one SaveItem and are checked by reading the
      // definition back.
      changes.SetPropertyValue("name", "a2");
      changes.SetPropertyValue("template", template);
      changes.SetPropertyValue("master", master);
      provider.SaveItem(a, changes, context);
      a = provider.GetItemDefinition(a.ID, context);
      Assert.Equal(new object[] { "a2", template, master }, new object[] { a.Name, a.TemplateID, a.MasterID });

      provider.MoveItem(b, a, context);
      Assert.Equal(a.ID, provider.GetParentID(b, context));
      // After the move only a is left under root; b now hangs under a.
      Assert.Equal(new[] { a.ID }, provider.GetChildIDs(root, context).ToArray());
      // A childless item gives null, not an empty list.
      Assert.Null(provider.GetChildIDs(b, context));

      Assert.Equal(b.ID, provider.ResolvePath("/items/a2/b", context));
      // A path step may be an item ID in place of a name.
      Assert.Equal(b.ID, provider.ResolvePath("/items/" + a.ID + "/b", context));
      // b is no longer directly under items, so this path finds nothing.
      Assert.Null(provider.ResolvePath("/items/b", context));
      // The leading // searches at any depth.
      Assert.Equal(a.ID, provider.SelectSingleID("//a2", context));
      Assert.Equal(new[] { b.ID }, provider.SelectIDs("/items/a2/b", context).ToArray());

      ID copyID = ID.NewID;
      provider.CopyItem(a, root, "copy", copyID, context);
      Assert.Equal("copy", provider.GetItemDefinition(copyID, context).Name);
      // The copy sits beside a under root, listed after it.
      Assert.Equal(new[] { a.ID, copyID }, provider.GetChildIDs(root, context).ToArray());

      // Deleting a takes its child b with it, while the copy, a separate item, stays.
      provider.DeleteItem(a, context);
      Assert.Null(provider.GetItemDefinition(a.ID, context));
      Assert.Null(provider.GetItemDefinition(b.ID, context));
      Assert.NotNull(provider.GetItemDefinition(copyID, context));
    }

    [Theory, MemberData(nameof(Providers))]
    public void FieldsAndVersions(string providerType)
    {
      DataProvider provider = Provider(providerType);
      // Field triples of name, shared and unversioned: ids[1] is the versioned Title, ids[2] the
      // shared field, ids[3] the unversioned one.
      ID[] ids = Template(provider, "Versioned", TemplateRoot(provider), "Title", false, false, "Shared", true, false, "Unversioned", false, true);
      ItemDefinition item = Create(provider, "page", ids[0], NoParent);
      Write(provider, item, En, 1, ids[1], "title 1");
      // Adding a version to en 1 returns the new number, 2.
      Assert.Equal(2, provider.AddVersion(item, new VersionUri(En, Version.Parse(1)), context));
      // Written through en 1 yet read on en 2 below: a shared value holds for every version and
      // language, an unversioned one for every version of its language.
      Write(provider, item, En, 1, ids[2], "shared", ids[3], "unversioned");
      Write(provider, item, En, 2, ids[1], "title 2");
      // German gets its own Title and unversioned value, yet sees the shared value written through
      // English.
      Write(provider, item, Language.Parse("de"), 1, ids[1], "titel", ids[3], "unversioniert");

      // Versions come back ordered by language, then number.
      Assert.Equal(new[] { "de 1", "en 1", "en 2" }, provider.GetItemVersions(item, context).Select(v => v.Language + " " + v.Version));
      FieldList fields = MySqlDatabases.Fields(provider, item, En, 2);
      Assert.Equal(new[] { "title 2", "shared", "unversioned" }, new[] { fields[ids[1]], fields[ids[2]], fields[ids[3]] });
      fields = MySqlDatabases.Fields(provider, item, Language.Parse("de"), 1);
      Assert.Equal(new[] { "titel", "shared", "unversioniert" }, new[] { fields[ids[1]], fields[ids[2]], fields[ids[3]] });

      // A null value removes the field from en 2.
      Write(provider, item, En, 2, ids[1], null);
      Assert.Null(MySqlDatabases.Fields(provider, item, En, 2)[ids[1]]);

      // Removing the version that the shared and unversioned values were written through leaves
      // them readable on en 2.
      provider.RemoveVersion(item, new VersionUri(En, Version.Parse(1)), context);
      Assert.Equal(new[] { "de 1", "en 2" }, provider.GetItemVersions(item, context).Select(v => v.Language + " " + v.Version));
      fields = MySqlDatabases.Fields(provider, item, En, 2);
      Assert.Equal(new[] { null, "shared", "unversioned" }, new[] { fields[ids[1]], fields[ids[2]], fields[ids[3]] });

      // An item with no English version keeps its shared value when the version holding it goes.
      ItemDefinition german = Create(provider, "seite", ids[0], NoParent);
      Write(provider, german, Language.Parse("de"), 1, ids[1], "titel 1");
      provider.AddVersion(german, new VersionUri(Language.Parse("de"), Version.Parse(1)), context);
      Write(provider, german, Language.Parse("de"), 1, ids[2], "geteilt");
      provider.RemoveVersion(german, new VersionUri(Language.Parse("de"), Version.Parse(1)), context);
      Assert.Equal("geteilt", MySqlDatabases.Fields(provider, german, Language.Parse("de"), 2)[ids[2]]);
    }

    [Theory, MemberData(nameof(Providers))]
    public void Templates(string providerType)
    {
      DataProvider provider = Provider(providerType);
      // A plain folder item under the template root; its name becomes part of the template's full
      // name.
      ItemDefinition folder = Create(provider, "Samples", ID.NewID, TemplateRoot(provider));
      ID[] baseIDs = Template(provider, "Base", TemplateRoot(provider), "Created", true, false);
      ID[] ids = Template(provider, "Article", folder, "Body", false, false);
      ItemDefinition article = provider.GetItemDefinition(ids[0], context);
      // The base template link is a field of the template item, holding the base template's ID as
      // a string.
      Write(provider, article, En, 1, FieldIDs.BaseTemplate, baseIDs[0].ToString());

      Template template = provider.GetTemplates(context)[ids[0]];
      // FullName is the path below the template root, folder then template: Samples/Article.
      Assert.Equal("Samples/Article", template.FullName);
      Assert.Equal(new[] { baseIDs[0] }, template.BaseIDs);
      // With false only the template's own fields come back: the one Body field, whose section,
      // type and title come from the items Template wrote.
      TemplateField body = template.GetFields(false).Single();
      Assert.Equal(new object[] { "Body", "Data", "text", false, "Title of Body" }, new object[] { body.Name, body.Section.Name, body.Type, body.IsShared, body.GetTitle(En) });
      // With true the base template's fields follow the own ones and keep their shared setting.
      Assert.Equal(new[] { ids[1], baseIDs[1] }, template.GetFields(true).Select(f => f.ID));
      Assert.True(template.GetFields(true)[1].IsShared);
    }

    [Theory, MemberData(nameof(Providers))]
    public void ChangeTemplate(string providerType)
    {
      DataProvider provider = Provider(providerType);
      ID[] source = Template(provider, "Source", TemplateRoot(provider), "Kept", false, false, "Dropped", false, false);
      ID[] target = Template(provider, "Target", TemplateRoot(provider), "Renamed", false, false);
      ItemDefinition item = Create(provider, "changing", source[0], NoParent);
      ItemDefinition other = Create(provider, "other", source[0], NoParent);
      Write(provider, item, En, 1, source[1], "kept", source[2], "dropped");
      Write(provider, other, En, 1, source[1], "other");

      TemplateCollection templates = provider.GetTemplates(context);
      // The list targets the Target template; each change pairs a field of Source with its
      // counterpart in Target, or with null.
      TemplateChangeList changes = new TemplateChangeList(templates[target[0]]);
      Func<ID, ID, TemplateField> field = (template, id) => templates[template].GetFields(false).Single(f => f.ID == id);
      // ChangeFieldID carries Kept's value over to Renamed; the DeleteField below drops Dropped's
      // value.
      changes.Changes.Add(new TemplateChangeList.TemplateChange(TemplateChangeAction.ChangeFieldID, field(source[0], source[1]), field(target[0], target[1])));
      changes.Changes.Add(new TemplateChangeList.TemplateChange(TemplateChangeAction.DeleteField, field(source[0], source[2]), null));
      provider.ChangeTemplate(item, changes, context);

      item = provider.GetItemDefinition(item.ID, context);
      Assert.Equal(target[0], item.TemplateID);
      FieldList fields = MySqlDatabases.Fields(provider, item, En, 1);
      // Only the renamed field is left on the item, and it holds the kept value.
      Assert.Equal(new[] { target[1] }, fields.Select(f => f.Key));
      Assert.Equal("kept", fields[target[1]]);
      // The other item of the same template is untouched: the change applies only to the item
      // passed.
      Assert.Equal("other", MySqlDatabases.Fields(provider, other, En, 1)[source[1]]);
    }

    [Theory, MemberData(nameof(Providers))]
    public void Properties(string providerType)
    {
      DataProvider provider = Provider(providerType);
      // Setting an existing key again replaces its value.
      provider.SetProperty("key", "first", context);
      provider.SetProperty("key", "second", context);
      Assert.Equal("second", provider.GetProperty("key", context));
      // false removes only the exact key.
      provider.RemoveProperty("key", false, context);
      Assert.Null(provider.GetProperty("key", context));

      provider.SetProperty("user.a", "1", context);
      provider.SetProperty("user.b", "2", context);
      provider.SetProperty("username", "3", context);
      // true removes every key that starts with the prefix; username lacks the dot and survives.
      provider.RemoveProperty("user.", true, context);
      Assert.Equal(new[] { null, null, "3" }, new[] { "user.a", "user.b", "username" }.Select(k => provider.GetProperty(k, context)));
    }

    [Theory, MemberData(nameof(Providers))]
    public void PublishQueueAndWorkflow(string providerType)
    {
      DataProvider provider = Provider(providerType);
      DateTime start = new DateTime(2020, 1, 1, 12, 0, 0);
      ID[] ids = { ID.NewID, ID.NewID, ID.NewID };
      for (int i = 0; i < ids.Length; i++)
      {
        // Queued at start, start plus 2 hours and start plus 4 hours.
        provider.AddToPublishQueue(ids[i], "Saved", start.AddHours(i * 2), context);
      }
      // The window from start to start+3h holds the first two entries, at 0 and 2 hours.
      Assert.Equal(new[] { ids[0], ids[1] }, provider.GetPublishQueue(start, start.AddHours(3), context).ToArray());
      // Cleanup drops the entries at or before start+2h, leaving only ids[2] at 4 hours.
      provider.CleanupPublishQueue(start.AddHours(2), context);
      Assert.Equal(new[] { ids[2] }, provider.GetPublishQueue(start.AddDays(-1), start.AddDays(1), context).ToArray());
      // An empty window gives null, not an empty list.
      Assert.Null(provider.GetPublishQueue(start.AddDays(1), start.AddDays(2), context));

      ItemDefinition item = Create(provider, "in workflow", ID.NewID, NoParent);
      string state = ID.NewID.ToString();
      // The workflow state field is written on en 1, and that version is what the lookup returns.
      Write(provider, item, En, 1, FieldIDs.WorkflowState, state);
      // The workflow ID passed is new and unrelated to the item, yet the item is found by its
      // state.
      DataUri uri = provider.GetItemsInWorkflowState(new WorkflowInfo(ID.NewID.ToString(), state), context).Single();
      Assert.Equal(new object[] { item.ID, En, Version.Parse(1) }, new object[] { uri.ItemID, uri.Language, uri.Version });
    }

    // A command runs on the open scope's transaction: what it did is gone when the scope ends uncommitted.
    [Fact]
    public void CommandsJoinTheOpenTransaction()
    {
      DataProvider provider = Provider("MySql5DataProvider");
      // The scope is disposed without a commit, so its transaction rolls back.
      using (new MySqlTransactionScope(ConnectionString("MySql5DataProvider")))
      {
        provider.SetProperty("in scope", "value", context);
        // Inside the scope the value is visible, read on the same transaction.
        Assert.Equal("value", provider.GetProperty("in scope", context));
      }
      Assert.Null(provider.GetProperty("in scope", context));
    }

    [Theory, MemberData(nameof(Providers))]
    public void FailingCommandThrows(string providerType)
    {
      DataProvider provider = Provider(providerType);
      ItemDefinition item = Create(provider, "original", ID.NewID, NoParent);
      // Creating a second item with an existing ID fails and surfaces as
      // MySqlDataProviderException.
      Assert.Throws<MySqlDataProviderException>(() => provider.CreateItem(item.ID, "again", ID.NewID, NoParent, context));
      // The failed create leaves the original item's name unchanged.
      Assert.Equal("original", provider.GetItemDefinition(item.ID, context).Name);
    }
  }
}
