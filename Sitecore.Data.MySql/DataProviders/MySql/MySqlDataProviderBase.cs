/*
 * Maps Sitecore data provider operations onto MySQL stored procedures and SQL text, and leaves
 * field writing, field updates, property removal and the procedure adapter to subclasses. Every
 * operation goes through the CommandManager built once in the constructor. Reads call GetValues
 * and walk the flat ArrayList it returns in fixed-width rows. Writes call Execute or
 * ExecuteNonQuery inside a MySqlTransactionScope, which is committed only after the command
 * returns and is disposed in a finally block. Template loading runs in a fixed sequence that fills
 * ID-keyed hashtables of builders, so later steps can attach sections and fields to builders
 * created earlier. Path queries become a parameterized self-join over the items table, with one
 * alias per path segment.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.MySql.Procedures;
using Sitecore.Data.Items;
using Sitecore.Data.Sql;
using Sitecore.Data.Templates;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Workflows;
using MySql.Data.MySqlClient;

namespace Sitecore.Data.DataProviders.MySql
{
  /// <summary>
  /// Derived classes supply CreateProcedureAdapter, RemoveProperty, UpdateItemFields and
  /// WriteField. Behaviour here depends on those overrides: for example, RemoveVersion restores
  /// cached field values through WriteField.
  /// </summary>
  public abstract class MySqlDataProviderBase : DataProvider
  {
    // Methods
    public MySqlDataProviderBase(string connection)
    {
      Error.AssertString(connection, "connection", true);
      this.connectionString = connection;
      // CreateProcedureAdapter is a virtual call made from this constructor, so a subclass
      // override runs before the subclass constructor body and cannot depend on fields that body
      // sets.
      this.commandManager = new CommandManager(connection, this.CreateProcedureAdapter());
      // The helper is given this provider instance; GetItemFields and GetCachableFields use it for
      // template lookups and field filtering.
      this.helper = new DataProviderHelper(this);
    }

    public override bool AddToPublishQueue(ID itemID, string action, System.DateTime date, CallContext context)
    {
      // Transaction pattern used by the writes: the scope opens over the stored connection string,
      // Commit runs only when the command returns normally, and the finally block disposes the
      // scope either way, so an exception leaves the scope disposed without Commit having been
      // called.
      MySqlTransactionScope scope = new MySqlTransactionScope(connectionString);
      try
      {
        // The entry is sent with an empty language and version 0; only the item ID, date and
        // action vary between calls.
        this.CommandManager.Execute("sc_AddToPublishQueue", new object[] { "ItemID", itemID, "Language", "", "Version", 0, "Date", date, "Action", action });

        scope.Commit();
      }
      finally
      {
        scope.Dispose();
      }

      return true;
    }

    public override int AddVersion(ItemDefinition item, VersionUri baseVersion, CallContext context)
    {
      MySqlTransactionScope scope = new MySqlTransactionScope(connectionString);
      try
      {
        // NewRev is sent empty and NewVersion as 0; the first value the procedure returns is read
        // as the new version number.
        ArrayList values = this.CommandManager.GetValues("sc_AddVersion", new object[] { "ItemID", item.ID, "Language", baseVersion.Language, "Version", baseVersion.Version, "NewRev", "", "Created", System.DateTime.Now, "NewVersion", 0 });
        // Commit happens only when the procedure returned at least one value; with an empty result
        // the scope is disposed without Commit and -1 is returned. MainUtil.GetInt also falls back
        // to -1 if the first value cannot be read as an integer.
        if (values.Count >= 1)
        {
          scope.Commit();
          return MainUtil.GetInt(values[0], -1);
        }
      }
      finally
      {
        if (scope != null)
        {
          scope.Dispose();
        }
      }

      return -1;
    }

    public override bool ChangeTemplate(ItemDefinition item, TemplateChangeList changeList, CallContext context)
    {
      // All SQL for the change is collected into one batch and sent in a single ExecuteNonQuery
      // inside one scope, so field remapping, field deletion and the template switch are committed
      // together.
      SqlBatch batch = new SqlBatch(false);
      batch.AddParameter("ItemID", item.ID);
      foreach (TemplateChangeList.TemplateChange change in changeList.Changes)
      {
        // Only field ID changes and field deletions produce SQL; any other change action in the
        // list adds nothing to the batch.
        switch (change.Action)
        {
          case TemplateChangeAction.ChangeFieldID:
            this.AddFieldSql(change, item.ID, batch);
            continue;

          case TemplateChangeAction.DeleteField:
            this.RemoveFieldSql(change, item.ID, batch);
            continue;
        }
      }
      // The items row update is appended after the field statements, so it is the last statement
      // in the batch.
      this.ChangeTemplateSql(item.ID, changeList.Target.ID, batch);

      MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
      try
      {
        this.CommandManager.ExecuteNonQuery(batch);

        scope.Commit();
      }
      finally
      {
        scope.Dispose();
      }
      return true;
    }

    public override bool CleanupPublishQueue(System.DateTime to, CallContext context)
    {
      MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
      try
      {
        // The cutoff date is passed straight to sc_CleanupPublishQueue; true is returned whenever
        // the call does not throw.
        this.CommandManager.Execute("sc_CleanupPublishQueue", new object[] { "Date", to });

        scope.Commit();
      }
      finally
      {
        scope.Dispose();
      }

      return true;
    }

    public override bool CopyItem(ItemDefinition source, ItemDefinition destination, string copyName, ID copyID, CallContext context)
    {
      MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
      try
      {
        // The copy's ID and name come from the caller; the creation time is read from the local
        // clock at call time.
        this.CommandManager.Execute("sc_CopyItem", new object[] { "ItemID", source.ID, "ParentID", destination.ID, "CopyName", copyName, "CopyID", copyID, "Created", System.DateTime.Now });

        scope.Commit();
      }
      finally
      {
                scope.Dispose();
      }

      return true;
    }

    public override bool CreateItem(ID itemID, string itemName, ID templateID, ItemDefinition parent, CallContext context)
    {
      MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
      try
      {
        // Parameters are name/value pairs in alternating slots, the same layout the other calls
        // pass inline: even indices hold names and odd indices hold values, so the 14 slots give 7
        // parameters.
        object[] pairs = new object[14];
        pairs[0] = "ItemID";
        pairs[1] = itemID;
        pairs[2] = "ItemName";
        pairs[3] = itemName;
        pairs[4] = "TemplateID";
        pairs[5] = templateID;
        pairs[6] = "MasterID";
        // New items are created with a null master ID.
        pairs[7] = ID.Null;
        pairs[8] = "ParentID";
        pairs[9] = parent.ID;
        pairs[10] = "Created";
        pairs[11] = System.DateTime.Now;
        pairs[12] = "Updated";
        pairs[13] = System.DateTime.Now;
        this.CommandManager.Execute("sc_CreateItem", pairs);

        scope.Commit();
      }
      finally
      {
        if (scope != null)
        {
          scope.Dispose();
        }
      }

      return true;
    }

    /// <summary>
    /// Supplies the adapter handed to CommandManager; the base constructor calls it.
    /// </summary>
    protected abstract ProcedureAdapter CreateProcedureAdapter();
    public override bool DeleteItem(ItemDefinition item, CallContext context)
    {
      MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
      try
      {
        // True is returned from inside the try once Commit succeeds; the finally block still
        // disposes the scope before the value reaches the caller.
        this.CommandManager.Execute("sc_DeleteItem", new object[] { "ItemID", item.ID });

        scope.Commit();
        return true;
      }
      finally
      {
        if (scope != null)
        {
          scope.Dispose();
        }
      }
    }

    public override Sitecore.Data.ID GetParentID(ItemDefinition item, CallContext context)
    {
      // Reads without a transaction scope; the first returned value is parsed as the parent ID,
      // and an empty result yields null.
      ArrayList values = this.CommandManager.GetValues("sc_GetParentID", new object[] { "ItemID", item.ID });
      if (values.Count >= 1)
      {
        return (Sitecore.Data.ID.Parse(values[0]));
      }

      return null;
    }
    public override string GetProperty(string name, CallContext context)
    {
      // The first value is returned as a string; an empty result gives null rather than an empty
      // string.
      ArrayList values = this.CommandManager.GetValues("sc_GetProperty", new object[] { "Key", name });
      if (values.Count >= 1)
      {
        return values[0].ToString();
      }
      else
      {
        return null;
      }
    }
    public override bool SetProperty(string name, string value, CallContext context)
    {
      // sc_SetProperty runs outside a transaction scope. A first returned value of 0 then triggers
      // sc_InsertProperty for the same key and value inside its own scope. Any other value, or an
      // empty result, skips the insert, and true is returned in every case.
      ArrayList values = this.CommandManager.GetValues("sc_SetProperty", new object[] { "Key", name, "Value", value });
      if (values.Count >= 1)
      {
        if (Convert.ToInt32(values[0]) == 0)
        {
          MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
          try
          {
            this.CommandManager.Execute("sc_InsertProperty", new object[] { "Key", name, "Value", value });
            scope.Commit();
          }
          finally
          {
            scope.Dispose();
          }
        }
      }
      return true;
    }
    public abstract override bool RemoveProperty(string name, bool isPrefix, CallContext context);

    public override FieldList GetItemFields(ItemDefinition item, VersionUri versionUri, CallContext context)
    {
      // Results are read as four-value rows of field ID, value, language and version. Only the
      // item ID is passed, so narrowing to the requested version happens here through
      // Helper.IncludeField.
      ArrayList values = this.CommandManager.GetValues("sc_GetItemFields", new object[] { "ItemID", item.ID });
      int columns = 4;
      // Fewer than four values means there is not even one full row, so null is returned instead
      // of an empty list.
      if (values.Count >= columns)
      {
        // The template is looked up once and reused for the IncludeField check on every row.
        Template template = this.Helper.GetTemplate(item.TemplateID, context);
        FieldList list = new FieldList();
        // The Count - 3 bound stops before a partial trailing row: 9 values give rows starting at
        // 0 and 4, and the ninth value is ignored.
        for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
        {
          ID id = ID.Parse(values[i]);
          string value = values[i + 1].ToString();
          Language language = Language.Parse(values[i + 2]);
          Sitecore.Data.Version version = Sitecore.Data.Version.Parse(values[i + 3]);
          if (this.Helper.IncludeField(id, language, version, template, versionUri))
          {
              list.Add(id, value);
          }
        }
        return list;
      }
      return null;
    }

    public override Sitecore.Data.ItemDefinition GetItemDefinition(Sitecore.Data.ID itemID, CallContext context)
    {
      // Expects name, template ID and master ID as the first three values; a shorter result yields
      // null.
      ArrayList values = this.CommandManager.GetValues("sc_GetItemDefinition", new object[] { "ItemID", itemID });
      if (values.Count >= 3)
      {
        string name = values[0].ToString();
        ID templateID = Sitecore.Data.ID.Parse(values[1]);
        ID masterID = Sitecore.Data.ID.Parse(values[2]);
        return new Sitecore.Data.ItemDefinition(itemID, name, templateID, masterID);
      }

      return null;
    }
    public override Sitecore.Collections.VersionUriList GetItemVersions(ItemDefinition item, CallContext context)
    {
      ArrayList values = this.CommandManager.GetValues("sc_GetItemVersions", new object[] { "ItemID", item.ID });
      // Values come in language/version pairs, and the Count - 1 bound drops a lone trailing
      // value, so 5 values give two entries. A non-empty result produces a list; an empty result
      // returns null.
      if (values.Count > 0)
      {
        VersionUriList list = new VersionUriList();
        for (int i = 0; i < (values.Count - 1); i += 2)
        {
          Language language = Language.Parse(values[i]);
          Sitecore.Data.Version version = Sitecore.Data.Version.Parse(values[i + 1]);
          list.Add(language, version);
        }
        return list;
      }

      return null;
    }

    public override Sitecore.Data.Templates.TemplateCollection GetTemplates(CallContext context)
    {
      // The steps must run in this order. Section items need the template builders keyed by
      // template ID. Section settings and field items need the section builders. Field settings
      // need the field builders. Each step skips rows whose parent builder is not in its table.
      TemplateCollection result = new TemplateCollection();
      System.Collections.Hashtable templates = new System.Collections.Hashtable();
      System.Collections.Hashtable templateSections = new System.Collections.Hashtable();
      System.Collections.Hashtable templateFields = new System.Collections.Hashtable();
      this.GetTemplateItems(templates, result);
      this.GetTemplateSectionItems(templates, templateSections);
      this.SetTemplateSectionFields(templateSections);
      this.GetTemplateFieldItems(templateSections, templateFields);
      this.SetTemplateFieldFields(templateFields);
      System.Collections.ArrayList list = new System.Collections.ArrayList();
      // By this point the builders have received their sections, fields, base IDs and full names.
      foreach (Template.Builder builder in templates.Values)
      {
        list.Add(builder.Template);
      }
      // Reset replaces the collection's contents with the built templates; the same collection was
      // handed to each Template.Builder in GetTemplateItems.
      result.Reset(list.ToArray(typeof(Template)) as Template[]);
      return result;
    }
    internal void GetTemplateItems(System.Collections.Hashtable templates, TemplateCollection templateCollection)
    {
      // Rows are item ID, name and parent ID for items whose template is the template template.
      ArrayList values = this.CommandManager.GetValues("sc_GetItemsByTemplateID", new object[] { "TemplateID", Sitecore.TemplateIDs.Template });
      int columns = 3;
      for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
      {
        Sitecore.Data.ID id = Sitecore.Data.ID.Parse(values[i]);
        string name = values[i + 1].ToString();
        ID parentID = Sitecore.Data.ID.Parse(values[i + 2]);
        Template.Builder builder = new Template.Builder(name, id, templateCollection);
        templates[id] = builder;
        // A template placed directly under the template root keeps the name given to its builder.
        // A deeper template gets a slash-joined full name from GetFullName, which costs one query
        // per ancestor.
        if (parentID != Sitecore.ItemIDs.TemplateRoot)
        {
          this.SetTemplateFullName(builder);
        }
      }
      // Runs after the loop because it can set base IDs only on builders already in the table.
      this.SetTemplateSectionBaseIDs(templates);
    }
    internal void GetTemplateSectionItems(System.Collections.Hashtable templates, System.Collections.Hashtable templateSections)
    {
      ArrayList values = this.CommandManager.GetValues("sc_GetItemsByTemplateID", new object[] { "TemplateID", Sitecore.TemplateIDs.TemplateSection });
      int columns = 3;
      for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
      {
        Sitecore.Data.ID id = Sitecore.Data.ID.Parse(values[i]);
        string name = values[i + 1].ToString();
        // The third value is the parent ID and is used as the key into templates; a section whose
        // parent is not a loaded template is dropped.
        Sitecore.Data.ID key = Sitecore.Data.ID.Parse(values[i + 2]);
        Template.Builder builder = templates[key] as Template.Builder;
        if ((builder != null))
        {
          TemplateSection.Builder sectionBuilder = builder.AddSection(name, id);
          templateSections[id] = sectionBuilder;
        }
      }
    }

    internal void GetTemplateFieldItems(System.Collections.Hashtable templateSections, System.Collections.Hashtable templateFields)
    {
      ArrayList values = this.CommandManager.GetValues("sc_GetItemsByTemplateID", new object[] { "TemplateID", Sitecore.TemplateIDs.TemplateField });
      int columns = 3;
      for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
      {
        Sitecore.Data.ID id = Sitecore.Data.ID.Parse(values[i]);
        string name = values[i + 1].ToString();
        // Each field is attached to its parent section. A field whose parent is not a loaded
        // section is dropped and never enters templateFields, so its settings are later ignored.
        Sitecore.Data.ID key = Sitecore.Data.ID.Parse(values[i + 2]);
        TemplateSection.Builder sectionBuilder = templateSections[key] as TemplateSection.Builder;
        if (sectionBuilder != null)
        {
          TemplateField.Builder fieldBuilder = sectionBuilder.AddField(name, id);
          templateFields[id] = fieldBuilder;
        }
      }
    }
    internal void SetTemplateSectionFields(System.Collections.Hashtable templateSections)
    {
      // Rows are item ID, field ID, language and value; the language column is not read for
      // sections.
      ArrayList values = this.CommandManager.GetValues("sc_GetItemsFieldValue", new object[] { "TemplateID", Sitecore.TemplateIDs.TemplateSection });
      int columns = 4;
      for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
      {
        Sitecore.Data.ID id = Sitecore.Data.ID.Parse(values[i]);
        Sitecore.Data.ID fieldID = Sitecore.Data.ID.Parse(values[i + 1]);
        string value = values[i + 3].ToString();
        TemplateSection.Builder builder = templateSections[id] as TemplateSection.Builder;
        if (builder != null)
        {
          // Unrecognised field IDs are ignored. A flag counts as set only when the stored value is
          // exactly "1", and a sort order that is not an integer becomes 0.
          if (fieldID == Sitecore.TemplateSectionFieldIDs.Control)
          {
            builder.SetControl(value);
          }
          else if (fieldID == Sitecore.TemplateSectionFieldIDs.HideFields)
          {
            builder.SetHideFields(value == "1");
          }
          else if (fieldID == Sitecore.TemplateSectionFieldIDs.HiddenByDefault)
          {
            builder.SetHiddenByDefault(value == "1");
          }
          else if (fieldID == Sitecore.FieldIDs.Icon)
          {
            builder.SetIcon(value);
          }
          else if (fieldID == Sitecore.FieldIDs.Sortorder)
          {
            builder.SetSortorder(Sitecore.MainUtil.GetInt(value, 0));
          }
        }
      }
    }
    internal void SetTemplateFieldFields(System.Collections.Hashtable templateFields)
    {
      // Uses the same four-column layout as section settings; here the language column is also
      // read and passed along with title, tooltip and description.
      ArrayList values = this.CommandManager.GetValues("sc_GetItemsFieldValue", new object[] { "TemplateID", Sitecore.TemplateIDs.TemplateField });
      int columns = 4;
      for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
      {
        Sitecore.Data.ID id = Sitecore.Data.ID.Parse(values[i]);
        Sitecore.Data.ID fieldID = Sitecore.Data.ID.Parse(values[i + 1]);
        Language language = Language.Parse(values[i + 2]);
        string value = values[i + 3].ToString();
        TemplateField.Builder builder = templateFields[id] as TemplateField.Builder;
        if (builder != null)
        {
          if (fieldID == Sitecore.TemplateFieldIDs.Type)
          {
            builder.SetType(value);
          }
          else if (fieldID == Sitecore.FieldIDs.Sortorder)
          {
            builder.SetSortorder(Sitecore.MainUtil.GetInt(value, 0));
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.Source)
          {
            builder.SetSource(value);
          }
          else if (fieldID == Sitecore.FieldIDs.Style)
          {
            builder.SetStyle(value);
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.Title)
          {
            builder.SetTitle(value, language);
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.ToolTip)
          {
            builder.SetToolTip(value, language);
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.Description)
          {
            builder.SetDescription(value, language);
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.HelpLink)
          {
            builder.SetHelpLink(value);
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.Shared)
          {
            // As for sections, boolean settings are true only for the exact string "1", and a
            // non-integer sort order becomes 0.
            builder.SetShared(value == "1");
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.Unversioned)
          {
            builder.SetUnversioned(value == "1");
          }
          else if (fieldID == Sitecore.FieldIDs.Icon)
          {
            builder.SetIcon(value);
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.DefaultValue)
          {
            builder.SetDefaultValue(value);
          }
          else if (fieldID == Sitecore.TemplateFieldIDs.ResetBlank)
          {
            builder.SetResetBlank(value == "1");
          }
        }
      }
    }
    internal void SetTemplateSectionBaseIDs(System.Collections.Hashtable templates)
    {
      // Rows are item ID and the raw base template field value; empty values are skipped, and the
      // string is handed to SetBaseIDs as it is.
      ArrayList values = this.CommandManager.GetValues("sc_GetFieldValues", new object[] { "FieldID", Sitecore.FieldIDs.BaseTemplate });
      int columns = 2;
      for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
      {
        Sitecore.Data.ID id = Sitecore.Data.ID.Parse(values[i]);
        string value = values[i + 1].ToString();
        if (value.Length > 0)
        {
          Template.Builder builder = templates[id] as Template.Builder;
          if (builder != null)
          {
            builder.SetBaseIDs(value);
          }
        }
      }
    }
    internal void SetTemplateFullName(Template.Builder builder)
    {
      // The full name is computed from the database by walking parent links, not from builder
      // state.
      string fullName = this.GetFullName(builder.Template.ID);
      builder.SetFullName(fullName);
    }
    /// <summary>
    /// Recursion stops at a null parent or at the template root, which is not included. For
    /// example, template T under folder F under the template root gives "F/T". If the item is not
    /// found, name stays empty and the parent stays null, so the result is an empty string.
    /// </summary>
    internal string GetFullName(Sitecore.Data.ID itemID)
    {
      string name = string.Empty;
      Sitecore.Data.ID parentID = Sitecore.Data.ID.Null;
      ArrayList values = this.CommandManager.GetValues("sc_GetItemNameParentID", new object[] { "ItemID", itemID });
      if (values.Count >= 2)
      {
        name = values[0].ToString();
        parentID = Sitecore.Data.ID.Parse(values[1]);
      }
      if (!parentID.IsNull && (parentID != Sitecore.ItemIDs.TemplateRoot))
      {
        return (this.GetFullName(parentID) + '/' + name);
      }
      return name;
    }

    public override bool MoveItem(ItemDefinition item, ItemDefinition destination, CallContext context)
    {

      MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
      try
      {
        // Uses the same transaction pattern as the other writes; the new parent is the
        // destination's ID.
        this.CommandManager.Execute("sc_MoveItem", new object[] { "ItemID", item.ID, "ParentID", destination.ID, "Updated", System.DateTime.Now });
        scope.Commit();
      }
      finally
      {
                scope.Dispose();

      }

      return true;
    }
    public override bool RemoveVersion(ItemDefinition item, VersionUri version, CallContext context)
    {
      // Shared and unversioned field values are read for the version being removed before
      // sc_RemoveVersion runs, and are written back once it has finished.
      ArrayList sharedFields = this.GetSharedFields(item, version, context);
      ArrayList unversionedFields = this.GetUnversionedFields(item, version, context);
      this.CommandManager.Execute("sc_RemoveVersion", new object[] { "ItemID", item.ID, "Language", version.Language, "Version", version.Version, "Updated", System.DateTime.Now });
      // Shared values go to the item's last listed version in any language (the null language).
      // Unversioned values go to the latest version in the removed version's language.
      this.FlushCachedFields(item, sharedFields, null);
      this.FlushCachedFields(item, unversionedFields, version.Language);
      return true;
    }
    internal ArrayList GetSharedFields(ItemDefinition item, VersionUri version, CallContext context)
    {
      return this.GetCachableFields(item, version, context, true, false);
    }
    internal ArrayList GetUnversionedFields(ItemDefinition item, VersionUri version, CallContext context)
    {
      return this.GetCachableFields(item, version, context, false, true);
    }
    /// <summary>
    /// Runs one query per matching template field and appends each result into a flat list, which
    /// FlushCachedFields reads as field ID, value and updated-time triples. IsShared is sent as 1
    /// for the shared pass and 0 for the unversioned pass. Returns null when the template cannot be
    /// found.
    /// </summary>
    internal ArrayList GetCachableFields(ItemDefinition item, VersionUri version, CallContext context, bool sharedFields, bool unversionedFields)
    {
      Template template = this.Helper.GetTemplate(item.TemplateID, context);
      if (template != null)
      {
        ArrayList list = new ArrayList();
        // Each pass sets exactly one flag, so a field is picked up by a pass only if it has the
        // property that pass is looking for.
        foreach (TemplateField field in template.GetFields(true))
        {
          if ((sharedFields && field.IsShared) || (unversionedFields && field.IsUnversioned))
          {
            ArrayList values = this.CommandManager.GetValues("sc_GetCachableFields", new object[] { "ItemID", item.ID, "Language", version.Language, "Version", version.Version, "FieldID", field.ID, "IsShared", sharedFields ? 1 : 0 });
            if ((values != null) && (values.Count > 0))
            {
              list.AddRange(values);
            }
          }
        }
        return list;
      }
      return null;
    }
    internal void FlushCachedFields(ItemDefinition item, ArrayList fields, Language language)
    {
      // Nothing is written for a null or empty list, or when no target version is found.
      if ((fields != null) && (fields.Count > 0))
      {
        // Without a language, the item's last listed version is used; with one, the latest version
        // in that language.
        VersionUri uri = (language != null) ? this.GetLatestVersion(item, language) : this.GetLatestVersion(item);
        if (uri != null)
        {
          MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
          try
          {
            // Walks triples, and the Count - 2 bound drops an incomplete trailing group, so 7
            // values write two fields. The third value of each triple must already be a DateTime,
            // since it is cast directly.
            for (int i = 0; i < (fields.Count - 2); i += 3)
            {
              ID fieldID = ID.Parse(fields[i]);
              string data = Sitecore.StringUtil.GetString(fields[i + 1]);
              System.DateTime updated = (System.DateTime)fields[i + 2];
              this.WriteField(item, uri.Language, uri.Version, fieldID, data, updated);
            }
            scope.Commit();
          }
          finally
          {
                        scope.Dispose();

          }
        }
      }
    }
    internal VersionUri GetLatestVersion(ItemDefinition item)
    {
      // Takes the final language/version pair from sc_GetItemVersions as the latest, so the result
      // depends on the order in which the procedure returns rows.
      ArrayList values = this.CommandManager.GetValues("sc_GetItemVersions", new object[] { "ItemID", item.ID });
      if ((values != null) && (values.Count > 0))
      {
        Language language = Language.Parse(values[values.Count - 2]);
        Sitecore.Data.Version version = Sitecore.Data.Version.Parse(values[values.Count - 1]);
        return new VersionUri(language, version);
      }
      return null;
    }
    internal VersionUri GetLatestVersion(ItemDefinition item, Language language)
    {
      ArrayList values = this.CommandManager.GetValues("sc_GetLatestVersion", new object[] { "ItemID", item.ID, "Language", language.ToString() });
      if ((values != null) && (values.Count > 0))
      {
        // Only the second returned value is read, as the version; the language in the result is
        // the one passed in.
        Sitecore.Data.Version version = Sitecore.Data.Version.Parse(values[1]);
        return new VersionUri(language, version);
      }
      return null;
    }
    protected object SyncRoot
    {
      get
      {
        return this._syncRoot;
      }
    }
    public CommandManager CommandManager
    {
      get
      {
        return this.commandManager;
      }
    }
    public DataProviderHelper Helper
    {
      get
      {
        return this.helper;
      }
    }
    /// <summary>
    /// Supplied by subclasses; SaveItem calls it after the definition update.
    /// </summary>
    protected abstract void UpdateItemFields(ItemDefinition item, ItemChanges changes);
    public override bool SaveItem(ItemDefinition item, ItemChanges changes, CallContext context)
    {
      // The definition update calls Commit on its own scope before the fields are written, so an
      // exception in UpdateItemFields comes after that Commit.
      this.UpdateItemDefinition(item, changes);
      this.UpdateItemFields(item, changes);
      return true;
    }

    protected void UpdateItemDefinition(ItemDefinition item, ItemChanges changes)
    {
      // Skips the database when no property changed. Name, template and master each fall back to
      // the item's current value when the change set holds none, so all three columns are
      // rewritten together.
      if (changes.HasPropertiesChanged)
      {
        string name = Sitecore.StringUtil.GetString(changes.GetPropertyValue("name"), item.Name);
        ID templateID = Sitecore.MainUtil.GetObject(changes.GetPropertyValue("template"), item.TemplateID) as ID;
        ID masterID = Sitecore.MainUtil.GetObject(changes.GetPropertyValue("master"), item.MasterID) as ID;
        MySqlTransactionScope scope = new MySqlTransactionScope(this.connectionString);
        try
        {
          this.CommandManager.Execute("sc_UpdateItemDefinition", new object[] { "ItemID", item.ID, "ItemName", name, "TemplateID", templateID, "MasterID", masterID, "Updated", System.DateTime.Now });
          scope.Commit();
        }
        finally
        {
                    scope.Dispose();

        }
      }
    }
    /// <summary>
    /// Writes one field value for a given language and version; FlushCachedFields relies on it to
    /// restore shared and unversioned values.
    /// </summary>
    protected abstract void WriteField(ItemDefinition item, Language language, Sitecore.Data.Version version, Sitecore.Data.ID fieldID, string value, System.DateTime updated);
    /// <summary>
    /// Adds a statement that changes the field ID on this item's field rows; when the source and
    /// target IDs are equal, nothing is added.
    /// </summary>
    internal void AddFieldSql(TemplateChangeList.TemplateChange change, Sitecore.Data.ID itemID, SqlBatch batch)
    {
      if (change.SourceField.ID != change.TargetField.ID)
      {
        string parameterName = batch.AddParameter("ItemID", itemID, true);
        string sourceParameter = batch.AddParameter("SourceID", change.SourceField.ID, false);
        string targetParameter = batch.AddParameter("TargetID", change.TargetField.ID, false);
        // Only the parameter names returned by AddParameter are spliced into the SQL text; the
        // values themselves stay in parameters.
        batch.AddSql("UPDATE fields SET FieldId = " + targetParameter + " WHERE FieldId = " + sourceParameter + " AND ItemId = " + parameterName);
      }
    }

    internal void ChangeTemplateSql(Sitecore.Data.ID itemID, Sitecore.Data.ID templateID, SqlBatch batch)
    {
      string parameterName = batch.AddParameter("ItemID", itemID, true);
      string templateParameter = batch.AddParameter("TemplateID", templateID, false);
      // Points the item's row at the new template; the field rows are handled by the other two
      // helpers.
      batch.AddSql("UPDATE items SET TemplateID = " + templateParameter + " WHERE ID = " + parameterName);
    }
    internal void RemoveFieldSql(TemplateChangeList.TemplateChange change, Sitecore.Data.ID itemID, SqlBatch batch)
    {
      string parameterName = batch.AddParameter("ItemID", itemID, true);
      string sourceParameter = batch.AddParameter("SourceID", change.SourceField.ID, false);
      // Deletes every stored value of the removed field on this item, in every language and
      // version.
      batch.AddSql("DELETE FROM fields WHERE FieldId = " + sourceParameter + " AND ItemId = " + parameterName);
    }
    public override Sitecore.Collections.IDList GetPublishQueue(System.DateTime from, System.DateTime to, CallContext context)
    {
      // Each returned value is one item ID; an empty result gives null rather than an empty list.
      ArrayList values = this.CommandManager.GetValues("sc_GetPublishQueue", new object[] { "FromDate", from, "ToDate", to });
      if (values.Count > 0)
      {
        IDList list = new IDList();
        for (int i = 0; i < values.Count; i++)
        {
          list.Add(Sitecore.Data.ID.Parse(values[i]));
        }
        return list;
      }
      return null;
    }
    public override Sitecore.Data.DataUri[] GetItemsInWorkflowState(WorkflowInfo info, CallContext context)
    {
      ArrayList values = this.CommandManager.GetValues("sc_GetItemsInWorkflowState", new object[] { "FieldId", Sitecore.FieldIDs.WorkflowState, "FieldValue", info.StateID });
      int columns = 3;
      if (values.Count >= columns)
      {
        // Rows are item ID, language and version. The array has Count / 3 slots, so a partial
        // trailing row is dropped, and i / 3 maps the row starts 0, 3 and 6 to slots 0, 1 and 2.
        Sitecore.Data.DataUri[] uriArray = new DataUri[values.Count / columns];
        for (int i = 0; i < (values.Count - (columns - 1)); i += columns)
        {
          Sitecore.Data.ID id = Sitecore.Data.ID.Parse(values[i]);
          Language language = Sitecore.Globalization.Language.Parse(values[i + 1]);
          Sitecore.Data.Version version = Sitecore.Data.Version.Parse(values[i + 2]);
          uriArray[i / columns] = new Sitecore.Data.DataUri(id, language, version);
        }
        return uriArray;
      }
      return null;
    }
    public override Sitecore.Collections.IDList GetChildIDs(ItemDefinition item, CallContext context)
    {
      // One value per child, added to the list in the order the procedure returns them.
      ArrayList values = this.CommandManager.GetValues("sc_GetChildIDs", new object[] { "ParentID", item.ID });
      if (values.Count > 0)
      {
        IDList list = new IDList();
        for (int i = 0; i < values.Count; i++)
        {
          list.Add(Sitecore.Data.ID.Parse(values[i]));
        }
        return list;
      }
      return null;
    }

    public override Sitecore.Data.ID ResolvePath(string itemPath, CallContext context)
    {
      // Only the first match is returned when several items share the path.
      IDList list = this.ResolveFullPath(itemPath);
      if ((list != null) && (list.Count > 0))
      {
        return list[0];
      }
      return null;
    }

    internal IDList ResolveFullPath(string itemPath)
    {
      // A path that is itself an ID is returned directly, without a database lookup.
      if (Sitecore.Data.ID.IsID(itemPath))
      {
        return IDList.Build(new Sitecore.Data.ID[] { Sitecore.Data.ID.Parse(itemPath) });
      }
      // The query is empty only when the path splits into no segments, in which case null is
      // returned.
      string query = this.MakePathQuery(itemPath);
      if (query.Length > 0)
      {
        IDbCommand command = this.CommandManager.CreateCommand(query, CommandType.Text);
        string[] segments = MainUtil.Split(itemPath, '/');
        // Parameter names must match the ones MakePathQuery placed in the SQL. Both use
        // PathNameParameter with the same segment index. Empty segments and ID segments get no
        // parameter, because they were either skipped or written inline.
        for (int j = 0; j < segments.Length; j++)
        {
          if (segments[j] != "" && !Sitecore.Data.ID.IsID(segments[j]))
          {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = PathNameParameter(j);
            parameter.Value = segments[j];
            command.Parameters.Add(parameter);
          }
        }
        // The connection comes from the command and is opened and closed here; the nested finally
        // blocks close the reader and the connection even if parsing a row throws.
        command.Connection.Open();
        try
        {
          IDataReader reader = command.ExecuteReader();
          try
          {
            // Returns null when no row matches; otherwise the first column of every row is read as
            // a Guid.
            if (reader.Read())
            {
              IDList list = new IDList();
              do
              {
                list.Add(Sitecore.Data.ID.Parse(reader.GetGuid(0)));
              }
              while (reader.Read());
              return list;
            }
          }
          finally
          {
            reader.Close();
          }
        }
        finally
        {
          command.Connection.Close();
        }
      }
      return null;
    }

      /// <summary>
      /// Builds a self-join of the items table with one alias per segment, starting from the null
      /// item ID and chaining each alias to the previous one through ParentID. For the segments
      /// sitecore and content, it selects Item2.ID from items Item1, items Item2 where
      /// Item1.ParentID is the formatted null ID, Item1.Name = ?ItemName1, Item2.ParentID =
      /// Item1.ID and Item2.Name = ?ItemName2.
      /// </summary>
      internal string MakePathQuery(string path)
      {
          StringBuilder builder = new StringBuilder();
          string[] segments = MainUtil.Split(path, '/');
          if (segments.Length > 0)
          {
              builder.Append("SELECT ");
              // The selected column is the ID of the last alias, the item at the end of the path.
              builder.Append(string.Concat("Item", segments.Length, ".ID AS ID0\r\nFROM "));
              int index = 0;
              while (index < segments.Length)
              {
                  builder.Append(string.Concat("items Item", (index + 1), ", "));
                  index++;
              }
              // Drops the trailing comma and space left by the loop.
              builder.Remove(builder.Length - 2, 2);
              builder.Append("\r\nWHERE ");
              string parentColumn = "" + Helper.FormatID(ItemIDs.Null) + "";
              for (int j = 0; j < segments.Length; j++)
              {
                  string alias = string.Concat("Item", (j + 1), ".");
                  builder.Append((alias + "ParentID = " + parentColumn + "") + "\r\nAND ");
                  // An empty segment adds only the parent link, so it matches any item at that
                  // depth under the previous alias.
                  if (segments[j] != "")
                  {
                      string column = "Name";
                      // An ID segment is compared on the ID column and written inline through
                      // Helper.FormatID; a name segment becomes a parameter that ResolveFullPath
                      // fills.
                      if (Sitecore.Data.ID.IsID(segments[j]))
                      {
                          column = "ID";
                      }
                      string[] textArray2 = new string[5];
                      textArray2[0] = alias;
                      textArray2[1] = column;
                      textArray2[2] = " = " + "" + "";
                      textArray2[3] = (column == "ID") ? Helper.FormatID(segments[j]) : PathNameParameter(j);
                      textArray2[4] = "" + "\r\nAND ";
                      builder.Append(string.Concat(textArray2));
                  }
                  // The next alias must have this alias as its parent.
                  parentColumn = alias + "ID";
              }
              // Trims the connector left after the last condition.
              builder.Remove(builder.Length - 5, 5);
              return builder.ToString();
          }
          return "";
      }

      private static string PathNameParameter(int index)
      {
          // Numbering is 1-based: segment index 0 gives ?ItemName1, which matches the Item1 alias.
          return "?ItemName" + (index + 1);
      }
      public override Sitecore.Data.ID SelectSingleID(string query, CallContext context)
    {
      // The quick name lookup is tried first. A null or empty result falls back to plain path
      // resolution, and a query neither form accepts gives null.
      IDList list = this.QuickStartXPathResolve(query);
      if ((list == null) || (list.Count == 0))
      {
        list = this.GenericXPathResolve(query);
      }
      if ((list != null) && (list.Count > 0))
      {
        return list[0];
      }
      return null;
    }

    public override Sitecore.Collections.IDList SelectIDs(string query, CallContext context)
    {
      // Uses the same fallback as SelectSingleID but returns the whole list, which may be null.
      IDList list = this.QuickStartXPathResolve(query);
      if ((list == null) || (list.Count == 0))
      {
        list = this.GenericXPathResolve(query);
      }
      return list;
    }

    internal IDList GenericXPathResolve(string xpaq)
    {
      // The query is treated as a plain item path only if it has no "//", no predicate bracket and
      // no attribute sign. For example, /sitecore/content goes to ResolveFullPath, while
      // /sitecore//content returns null.
      bool isPath = true;
      isPath = isPath && xpaq.IndexOf("//") < 0;
      isPath = isPath && xpaq.IndexOf('[') < 0;
      isPath = isPath && xpaq.IndexOf('@') < 0;
      if (isPath)
      {
        return this.ResolveFullPath(xpaq);
      }
      return null;
    }
    internal IDList QuickStartXPathResolve(string xpaq)
    {
      bool isNameQuery = true;
      // Accepts only a single-step descendant query: it must start with //, contain no other
      // slash, and have no predicate or attribute. For example, //home passes and is looked up by
      // name, while //home/child and //home[1] do not.
      isNameQuery = isNameQuery && xpaq.IndexOf("//") == 0;
      isNameQuery = isNameQuery && xpaq.IndexOf('[') < 0;
      isNameQuery = isNameQuery && xpaq.IndexOf('@') < 0;
      isNameQuery = isNameQuery && xpaq.LastIndexOf('/') == 1;
      if (isNameQuery)
      {
        // Strips the leading // to leave the bare name or ID.
        string itemPath = xpaq.Substring(2);
        return this.QuickXPathResolveItem(itemPath);
      }
      return null;
    }
    internal IDList QuickXPathResolveItem(string itemPath)
    {
      // An ID is returned as it is; otherwise the IDs that sc_SelectIdByName returns for that name
      // are collected, and an empty result gives null.
      if (Sitecore.Data.ID.IsID(itemPath))
      {
        return IDList.Build(new Sitecore.Data.ID[] { Sitecore.Data.ID.Parse(itemPath) });
      }
      ArrayList values = this.CommandManager.GetValues("sc_SelectIdByName", new object[] { "ItemName", itemPath });
      if (values.Count > 0)
      {
        IDList list = new IDList();
        for (int i = 0; i < values.Count; i++)
        {
          list.Add(Sitecore.Data.ID.Parse(values[i]));
        }
        return list;
      }

      return null;
    }
    /// <summary>
    /// Set once in the constructor and exposed through CommandManager; every query and command in
    /// this class is created through it.
    /// </summary>
    internal CommandManager commandManager;
    /// <summary>
    /// Each write opens its MySqlTransactionScope with this string; the command manager was built
    /// from the same value.
    /// </summary>
    protected string connectionString;
    internal DataProviderHelper helper;
    /// <summary>
    /// Lock object exposed to subclasses through SyncRoot.
    /// </summary>
    internal object _syncRoot = new object();
  }
}
