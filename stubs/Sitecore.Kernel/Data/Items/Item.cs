// Stand-in for the CMS host's Sitecore.Data.Items.Item: an item of a database in one language and version, holding the
// field values read when it was got. Field changes, renaming and name, template and master set in editing mode are kept
// between Editing.BeginEdit and EndEdit, then saved; adding, moves, copies, deleting and recycling go to the database at once.
using System;
using Sitecore.Collections;
using Sitecore.Data.Fields;
using Sitecore.Data.Templates;
using Sitecore.Globalization;
using Sitecore.Data.Managers;

namespace Sitecore.Data.Items
{
  public class Item : BaseItem
  {
    public Item(ID itemID, ItemData data, Database database)
    {
      ID = itemID;
      InnerData = data;
      Database = database;
      Editing = new ItemEditing(this);
    }

    public ID ID { get; }

    public ItemData InnerData { get; }

    public Database Database { get; }

    public ItemEditing Editing { get; }

    public string Name
    {
      get { return InnerData.Definition.Name; }
      set { Editing.SetProperty("name", value); }
    }

    public ID TemplateID
    {
      get { return InnerData.Definition.TemplateID; }
      set { Editing.SetProperty("template", value); }
    }

    public ID MasterID
    {
      get { return InnerData.Definition.MasterID; }
      set { Editing.SetProperty("master", value); }
    }

    public ID ParentID
    {
      get { return Database.DataManager.GetParentID(InnerData.Definition); }
    }

    public ItemVersions Versions
    {
      get { return new ItemVersions(this); }
    }

    public ItemStatistics Statistics
    {
      get { return new ItemStatistics(this); }
    }

    public ItemRuntimeSettings RuntimeSettings { get; } = new ItemRuntimeSettings();

    public ItemUri Uri
    {
      get { return new ItemUri(ID, Language, Version, Database); }
    }

    // A field's value (its standard value or "" where the item has none); set in editing mode, null resets it.
    public string this[ID fieldID]
    {
      get { return new Field(fieldID, this).Value; }
      set { Editing.SetField(fieldID, value, value == null); }
    }

    // A field by its name or ID.
    public new string this[string fieldName]
    {
      get { return base[fieldName]; }
      set
      {
        if (ID.IsID(fieldName))
        {
          this[ID.Parse(fieldName)] = value;
        }
        else
        {
          Fields[fieldName].Value = value;
        }
      }
    }

    public Language Language
    {
      get { return InnerData.Language; }
    }

    public Version Version
    {
      get { return InnerData.Version; }
    }

    public override FieldCollection Fields
    {
      get { return new FieldCollection(this); }
    }

    public ItemPath Paths
    {
      get { return new ItemPath(this); }
    }

    public ItemAxes Axes
    {
      get { return new ItemAxes(this); }
    }

    public Item Parent
    {
      get
      {
        ID parentID = Database.DataManager.GetParentID(InnerData.Definition);
        return parentID == null || parentID.IsNull ? null : Database.GetItem(parentID, Language);
      }
    }

    public ChildList Children
    {
      get { return new ChildList(this, Database.DataManager.GetChildIDs(InnerData.Definition)); }
    }

    public bool HasChildren
    {
      get { return Database.DataManager.GetChildIDs(InnerData.Definition).Count > 0; }
    }

    internal Template Template
    {
      get { return Database.Engines.TemplateEngine.GetTemplate(TemplateID); }
    }

    public ChildList GetChildren()
    {
      return Children;
    }

    public ChildList GetChildren(ChildListOptions options)
    {
      return Children;
    }

    public void MoveTo(Item destination)
    {
      Database.DataManager.MoveItem(InnerData.Definition, destination.InnerData.Definition);
    }

    // Copies the item and its descendants, with new IDs, under the destination.
    public Item CopyTo(Item destination, string copyName)
    {
      ID copyID = ID.NewID;
      Database.DataManager.CopyItem(InnerData.Definition, destination.InnerData.Definition, copyName, copyID);
      Item copy = Database.GetItem(copyID, Language);
      foreach (Item child in Children)
      {
        child.CopyTo(copy, child.Name);
      }
      return copy;
    }

    // Deletes the item with its descendants.
    public void Delete()
    {
      Database.DataManager.DeleteItem(InnerData.Definition);
    }

    // Moves the item and its descendants into the database's "recyclebin" archive; gives the archival ID.
    public Guid Recycle()
    {
      return Database.DataManager.ArchiveItem(InnerData.Definition, "recyclebin", Paths.FullPath);
    }

    public string TemplateName
    {
      get { return Template == null ? string.Empty : Template.Name; }
    }

    // Adds a child of that template, with a new ID.
    public Item Add(string name, TemplateID templateID)
    {
      return ItemManager.AddFromTemplate(name, templateID.ID, this, ID.NewID);
    }

    public Item Add(string name, TemplateItem template)
    {
      return Add(name, new TemplateID(template.ID));
    }

    // The item (its ID, name, template and the values it holds in its language and version) as ItemSerializer writes it.
    public string GetOuterXml(bool includeSubitems)
    {
      return ItemSerializer.GetItemXml(this, includeSubitems);
    }

    // Adds the items of the XML under this item.
    public void Paste(string xml, bool changeIDs, PasteMode mode)
    {
      ItemSerializer.PasteItemXml(xml, this, changeIDs, mode);
    }
  }
}
