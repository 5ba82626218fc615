// Stand-in for the CMS host's Sitecore.Data.DataProviders.Sql.SqlDataProvider: keeps a database's items in the v6 tables
// of its SqlDataApi's connection string: Items, SharedFields, UnversionedFields, VersionedFields (a version exists while
// it holds a field), Properties, and Archive/ArchivedItems/ArchivedFields for recycled items. Where a field's value is
// kept follows its template field's shared and unversioned flags; a field its template lacks is versioned.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Collections;
using Sitecore.Data.Archiving;
using Sitecore.Data.Items;
using Sitecore.Data.Templates;
using Sitecore.Globalization;

namespace Sitecore.Data.DataProviders.Sql
{
  public abstract class SqlDataProvider : DataProvider
  {
    private const int Shared = 0, Unversioned = 1, Versioned = 2;
    private static readonly string[] FieldTables = { "SharedFields", "UnversionedFields", "VersionedFields" };
    private static readonly string[] SharingTypes = { "shared", "unversioned", "versioned" };
    private static readonly string[] LanguageVersionColumns = { "", ", {0}Language{1}", ", {0}Language{1}, {0}Version{1}" };
    private static readonly string[] LanguageVersionValues = { "", ", {2}language{3}", ", {2}language{3}, {2}version{3}" };
    private static readonly string[] LanguageVersionWhere =
      { "", " AND {0}Language{1} = {2}language{3}", " AND {0}Language{1} = {2}language{3} AND {0}Version{1} = {2}version{3}" };

    private readonly SqlDataApi _api;

    protected SqlDataProvider(SqlDataApi api)
    {
      _api = api;
    }

    // The size of the chunks a blob is kept in (rows of the Blobs table).
    public int BlobChunkSize { get; set; } = 1024 * 1024;

    protected internal SqlDataApi Api
    {
      get { return _api; }
    }

    /// <summary>
    /// Each call here runs a query of its own, whereas the CMS host's SqlDataProvider answers item
    /// definitions, children and fields from its prefetch cache.
    /// </summary>
    public override ItemDefinition GetItemDefinition(ID itemID, CallContext context)
    {
      using (DataProviderReader reader = Api.CreateReader(
        "SELECT {0}Name{1}, {0}TemplateID{1}, {0}MasterID{1} FROM {0}Items{1} WHERE {0}ID{1} = {2}itemId{3}", "itemId", itemID))
      {
        return reader.Read()
          ? new ItemDefinition(itemID, Api.GetString(0, reader), ID.Parse(Api.GetGuid(1, reader)), ID.Parse(Api.GetGuid(2, reader)))
          : null;
      }
    }

    public override ID GetParentID(ItemDefinition item, CallContext context)
    {
      return GetIDs("SELECT {0}ParentID{1} FROM {0}Items{1} WHERE {0}ID{1} = {2}itemId{3}", "itemId", item.ID).FirstOrDefault();
    }

    // The children by name; those of ID.Null are the root items.
    public override IDList GetChildIDs(ItemDefinition item, CallContext context)
    {
      return GetIDs("SELECT {0}ID{1} FROM {0}Items{1} WHERE {0}ParentID{1} = {2}itemId{3} ORDER BY {0}Name{1}", "itemId", item.ID);
    }

    // "/name/name/…" from a root item, names in any case.
    public override ID ResolvePath(string itemPath, CallContext context)
    {
      ID id = ID.Null;
      foreach (string name in MainUtil.Split(itemPath, '/'))
      {
        id = GetIDs("SELECT {0}ID{1} FROM {0}Items{1} WHERE {0}ParentID{1} = {2}parentId{3} AND LOWER({0}Name{1}) = {2}name{3}",
          "parentId", id, "name", name.ToLowerInvariant()).FirstOrDefault();
        if (id == null)
        {
          return null;
        }
      }
      return id.IsNull ? null : id;
    }

    public override VersionUriList GetItemVersions(ItemDefinition item, CallContext context)
    {
      VersionUriList versions = new VersionUriList();
      using (DataProviderReader reader = Api.CreateReader("SELECT DISTINCT {0}Language{1}, {0}Version{1} FROM {0}VersionedFields{1} " +
        "WHERE {0}ItemId{1} = {2}itemId{3} ORDER BY {0}Language{1}, {0}Version{1}", "itemId", item.ID))
      {
        while (reader.Read())
        {
          versions.Add(Language.Parse(Api.GetString(0, reader)), Version.Parse(Api.GetInt(1, reader)));
        }
      }
      return versions;
    }

    // The shared values, the unversioned ones of the language and the versioned ones of the version.
    public override FieldList GetItemFields(ItemDefinition item, VersionUri versionUri, CallContext context)
    {
      FieldList fields = new FieldList();
      for (int kind = Shared; kind <= Versioned; kind++)
      {
        using (DataProviderReader reader = Api.CreateReader("SELECT {0}FieldId{1}, {0}Value{1} FROM {0}" + FieldTables[kind] +
          "{1} WHERE {0}ItemId{1} = {2}itemId{3}" + LanguageVersionWhere[kind], Pairs(kind, versionUri.Language, versionUri.Version, "itemId", item.ID)))
        {
          while (reader.Read())
          {
            fields.Add(ID.Parse(Api.GetGuid(0, reader)), Api.GetString(1, reader));
          }
        }
      }
      return fields;
    }

    public override bool CreateItem(ID itemID, string itemName, ID templateID, ItemDefinition parent, CallContext context)
    {
      Api.Execute("INSERT INTO {0}Items{1} ({0}ID{1}, {0}Name{1}, {0}TemplateID{1}, {0}MasterID{1}, {0}ParentID{1}, {0}Created{1}, {0}Updated{1}) " +
        "VALUES ({2}itemId{3}, {2}name{3}, {2}templateId{3}, {2}masterId{3}, {2}parentId{3}, {2}now{3}, {2}now{3})",
        "itemId", itemID, "name", itemName, "templateId", templateID, "masterId", ID.Null, "parentId", parent.ID, "now", DateTime.UtcNow);
      return true;
    }

    public override bool SaveItem(ItemDefinition item, ItemChanges changes, CallContext context)
    {
      ID templateID = MainUtil.GetObject(changes.GetPropertyValue("template"), item.TemplateID) as ID;
      if (changes.HasPropertiesChanged)
      {
        Api.Execute("UPDATE {0}Items{1} SET {0}Name{1} = {2}name{3}, {0}TemplateID{1} = {2}templateId{3}, {0}MasterID{1} = {2}masterId{3}, " +
          "{0}Updated{1} = {2}now{3} WHERE {0}ID{1} = {2}itemId{3}", "name", StringUtil.GetString(changes.GetPropertyValue("name"), item.Name),
          "templateId", templateID, "masterId", MainUtil.GetObject(changes.GetPropertyValue("master"), item.MasterID), "now", DateTime.UtcNow, "itemId", item.ID);
      }
      Template template = changes.HasFieldsChanged ? GetTemplates(context)[templateID] : null;
      foreach (FieldChange change in changes.FieldChanges)
      {
        TemplateField field = template == null ? null : Array.Find(template.GetFields(true), f => f.ID == change.FieldID);
        int kind = field == null ? Versioned : field.IsShared ? Shared : field.IsUnversioned ? Unversioned : Versioned;
        Api.Execute("DELETE FROM {0}" + FieldTables[kind] + "{1} WHERE {0}ItemId{1} = {2}itemId{3} AND {0}FieldId{1} = {2}fieldId{3}" + LanguageVersionWhere[kind],
          Pairs(kind, change.Language, change.Version, "itemId", item.ID, "fieldId", change.FieldID));
        if (!change.RemoveField)
        {
          InsertField(kind, item.ID, change);
        }
      }
      return true;
    }

    // Copies the item with its fields, not its children.
    public override bool CopyItem(ItemDefinition source, ItemDefinition destination, string copyName, ID copyID, CallContext context)
    {
      CreateItem(copyID, copyName, source.TemplateID, destination, context);
      foreach (KeyValuePair<int, FieldChange> row in GetFieldRows(source.ID))
      {
        InsertField(row.Key, copyID, row.Value);
      }
      return true;
    }

    public override bool MoveItem(ItemDefinition item, ItemDefinition destination, CallContext context)
    {
      Api.Execute("UPDATE {0}Items{1} SET {0}ParentID{1} = {2}parentId{3}, {0}Updated{1} = {2}now{3} WHERE {0}ID{1} = {2}itemId{3}",
        "parentId", destination.ID, "now", DateTime.UtcNow, "itemId", item.ID);
      return true;
    }

    // Deletes the item with its fields and descendants.
    public override bool DeleteItem(ItemDefinition item, CallContext context)
    {
      foreach (ID child in GetChildIDs(item, context))
      {
        DeleteItem(new ItemDefinition(child, string.Empty, ID.Null, ID.Null), context);
      }
      foreach (string table in FieldTables)
      {
        Api.Execute("DELETE FROM {0}" + table + "{1} WHERE {0}ItemId{1} = {2}itemId{3}", "itemId", item.ID);
      }
      Api.Execute("DELETE FROM {0}Items{1} WHERE {0}ID{1} = {2}itemId{3}", "itemId", item.ID);
      return true;
    }

    // The next version of the language, holding its creation date (a version exists while it holds a field).
    public override int AddVersion(ItemDefinition item, VersionUri baseVersion, CallContext context)
    {
      // Only a Created value is stored for the new version, so it starts with no other versioned
      // values; the CMS host's provider copies the values of the base version into the new one.
      int number = GetItemVersions(item, context).Where(v => v.Language.Equals(baseVersion.Language)).Select(v => v.Version.Number).DefaultIfEmpty(0).Max() + 1;
      InsertField(Versioned, item.ID, new FieldChange(FieldIDs.Created, baseVersion.Language, Version.Parse(number), DateUtil.IsoNow, false));
      return number;
    }

    public override bool RemoveVersion(ItemDefinition item, VersionUri version, CallContext context)
    {
      Api.Execute("DELETE FROM {0}VersionedFields{1} WHERE {0}ItemId{1} = {2}itemId{3}" + LanguageVersionWhere[Versioned],
        Pairs(Versioned, version.Language, version.Version, "itemId", item.ID));
      return true;
    }

    // The versioned and unversioned values of the language (Language.Invariant: of all languages), and the shared ones if asked.
    public override bool RemoveVersions(ItemDefinition item, Language language, bool removeSharedData, CallContext context)
    {
      for (int kind = removeSharedData ? Shared : Unversioned; kind <= Versioned; kind++)
      {
        bool allLanguages = kind == Shared || language.Equals(Language.Invariant);
        Api.Execute("DELETE FROM {0}" + FieldTables[kind] + "{1} WHERE {0}ItemId{1} = {2}itemId{3}" + (allLanguages ? string.Empty : " AND {0}Language{1} = {2}language{3}"),
          "itemId", item.ID, "language", language);
      }
      return true;
    }

    /// <summary>
    /// The whole stream goes into one Blobs row with Index 0, and BlobChunkSize is not used here;
    /// the CMS host's provider splits a blob into rows of that size.
    /// </summary>
    public override bool SetBlobStream(System.IO.Stream stream, Guid blobID, CallContext context)
    {
      System.IO.MemoryStream data = new System.IO.MemoryStream();
      stream.CopyTo(data);
      Api.Execute("INSERT INTO {0}Blobs{1} ({0}Id{1}, {0}BlobId{1}, {0}Index{1}, {0}Data{1}, {0}Created{1}) VALUES ({2}id{3}, {2}blobId{3}, 0, {2}data{3}, {2}now{3})",
        "id", ID.NewID, "blobId", blobID, "data", data.ToArray(), "now", DateTime.UtcNow);
      return true;
    }

    // Templates from the items based on TemplateIDs.Template, their sections and fields; a field's type, shared and
    // unversioned flags and a template's base templates are read from whichever field table holds them.
    public override TemplateCollection GetTemplates(CallContext context)
    {
      // Only the type, shared and unversioned flags and base templates are read, and sections and
      // fields come in name order; the CMS host also reads each section's and field's sort order
      // and orders them by it.
      ID[] valueIDs = { TemplateFieldIDs.Type, TemplateFieldIDs.Shared, TemplateFieldIDs.Unversioned, FieldIDs.BaseTemplate };
      string valueSql = string.Join(" UNION ALL ", FieldTables.Select(table => "SELECT {0}ItemId{1}, {0}FieldId{1}, {0}Value{1} FROM {0}" + table +
        "{1} WHERE {0}FieldId{1} IN ({2}type{3}, {2}shared{3}, {2}unversioned{3}, {2}base{3})"));
      Dictionary<ID, FieldList> values = new Dictionary<ID, FieldList>();
      using (DataProviderReader reader = Api.CreateReader(valueSql, "type", valueIDs[0], "shared", valueIDs[1], "unversioned", valueIDs[2], "base", valueIDs[3]))
      {
        while (reader.Read())
        {
          ID itemID = ID.Parse(Api.GetGuid(0, reader));
          if (!values.ContainsKey(itemID))
          {
            values[itemID] = new FieldList();
          }
          values[itemID].Add(ID.Parse(Api.GetGuid(1, reader)), Api.GetString(2, reader));
        }
      }
      Func<ID, ID, string> value = (itemID, fieldID) => values.ContainsKey(itemID) ? values[itemID][fieldID] : null;

      TemplateCollection templates = new TemplateCollection();
      Dictionary<ID, Template.Builder> builders = new Dictionary<ID, Template.Builder>();
      Dictionary<ID, TemplateSection.Builder> sections = new Dictionary<ID, TemplateSection.Builder>();
      using (DataProviderReader reader = Api.CreateReader("SELECT {0}ID{1}, {0}Name{1}, {0}TemplateID{1}, {0}ParentID{1} FROM {0}Items{1} " +
        "WHERE {0}TemplateID{1} IN ({2}template{3}, {2}section{3}, {2}field{3}) ORDER BY {0}Name{1}",
        "template", TemplateIDs.Template, "section", TemplateIDs.TemplateSection, "field", TemplateIDs.TemplateField))
      {
        List<object[]> rows = new List<object[]>();
        while (reader.Read())
        {
          rows.Add(new object[] { ID.Parse(Api.GetGuid(0, reader)), Api.GetString(1, reader), ID.Parse(Api.GetGuid(2, reader)), ID.Parse(Api.GetGuid(3, reader)) });
        }
        foreach (object[] row in rows.Where(r => (ID)r[2] == TemplateIDs.Template))
        {
          Template.Builder builder = new Template.Builder((string)row[1], (ID)row[0], templates);
          builder.SetBaseIDs(value((ID)row[0], FieldIDs.BaseTemplate) ?? string.Empty);
          builders[(ID)row[0]] = builder;
        }
        foreach (object[] row in rows.Where(r => (ID)r[2] == TemplateIDs.TemplateSection && builders.ContainsKey((ID)r[3])))
        {
          sections[(ID)row[0]] = builders[(ID)row[3]].AddSection((string)row[1], (ID)row[0]);
        }
        foreach (object[] row in rows.Where(r => (ID)r[2] == TemplateIDs.TemplateField && sections.ContainsKey((ID)r[3])))
        {
          TemplateField.Builder field = sections[(ID)row[3]].AddField((string)row[1], (ID)row[0]);
          field.SetType(value((ID)row[0], TemplateFieldIDs.Type));
          field.SetShared(value((ID)row[0], TemplateFieldIDs.Shared) == "1");
          field.SetUnversioned(value((ID)row[0], TemplateFieldIDs.Unversioned) == "1");
        }
      }
      templates.Reset(builders.Values.Select(builder => builder.Template).ToArray());
      return templates;
    }

    public override string GetProperty(string name, CallContext context)
    {
      using (DataProviderReader reader = Api.CreateReader("SELECT {0}Value{1} FROM {0}Properties{1} WHERE {0}Key{1} = {2}key{3}", "key", name))
      {
        return reader.Read() ? Api.GetString(0, reader) : null;
      }
    }

    public override bool SetProperty(string name, string value, CallContext context)
    {
      if (Api.Execute("UPDATE {0}Properties{1} SET {0}Value{1} = {2}value{3} WHERE {0}Key{1} = {2}key{3}", "value", value, "key", name) == 0)
      {
        Api.Execute("INSERT INTO {0}Properties{1} ({0}Key{1}, {0}Value{1}) VALUES ({2}key{3}, {2}value{3})", "key", name, "value", value);
      }
      return true;
    }

    public override bool RemoveProperty(string name, bool isPrefix, CallContext context)
    {
      Api.Execute("DELETE FROM {0}Properties{1} WHERE {0}Key{1} " + (isPrefix ? "LIKE" : "=") + " {2}key{3}", "key", isPrefix ? name + "%" : name);
      return true;
    }

    public override List<string> GetPropertyKeys(string prefix, CallContext context)
    {
      List<string> keys = new List<string>();
      using (DataProviderReader reader = Api.CreateReader("SELECT {0}Key{1} FROM {0}Properties{1} WHERE {0}Key{1} LIKE {2}prefix{3} ORDER BY {0}Key{1}", "prefix", prefix + "%"))
      {
        while (reader.Read())
        {
          keys.Add(Api.GetString(0, reader));
        }
      }
      return keys;
    }

    // Moves the item and its descendants into the archive of that name (an Archive row, their rows in ArchivedItems and
    // ArchivedFields) and gives the archival ID.
    internal Guid ArchiveItem(ItemDefinition item, string archiveName, string originalLocation, CallContext context)
    {
      Guid archivalID = Guid.NewGuid();
      // ArchivedBy is the operating-system user of the process here, where the CMS host records
      // the name of the context user.
      Api.Execute("INSERT INTO {0}Archive{1} ({0}ArchivalId{1}, {0}ItemId{1}, {0}ParentId{1}, {0}Name{1}, {0}OriginalLocation{1}, {0}ArchiveDate{1}, " +
        "{0}ArchivedBy{1}, {0}ArchiveName{1}) VALUES ({2}archivalId{3}, {2}itemId{3}, {2}parentId{3}, {2}name{3}, {2}location{3}, {2}now{3}, {2}user{3}, {2}archive{3})",
        "archivalId", archivalID, "itemId", item.ID, "parentId", GetParentID(item, context), "name", item.Name, "location", originalLocation,
        "now", DateTime.UtcNow, "user", Environment.UserName, "archive", archiveName);
      ArchiveTree(archivalID, item, context);
      DeleteItem(item, context);
      return archivalID;
    }

    // An entry per item archived in the archive of that name (of the item given only, where there is one).
    internal List<ArchiveEntry> GetArchiveEntries(string archiveName, ID itemID)
    {
      List<ArchiveEntry> entries = new List<ArchiveEntry>();
      string sql = "SELECT {0}ArchivalId{1} FROM {0}Archive{1} WHERE {0}ArchiveName{1} = {2}archive{3}";
      using (DataProviderReader reader = itemID == null ? Api.CreateReader(sql, "archive", archiveName) :
        Api.CreateReader(sql + " AND {0}ItemId{1} = {2}itemId{3}", "archive", archiveName, "itemId", itemID))
      {
        while (reader.Read())
        {
          // The entry takes nothing from its row; the CMS host's archive entries carry the
          // archival ID, item ID, name, archive date and user.
          entries.Add(new ArchiveEntry());
        }
      }
      return entries;
    }

    private void ArchiveTree(Guid archivalID, ItemDefinition item, CallContext context)
    {
      Api.Execute("INSERT INTO {0}ArchivedItems{1} ({0}RowId{1}, {0}ArchivalId{1}, {0}ItemId{1}, {0}Name{1}, {0}TemplateID{1}, {0}MasterID{1}, {0}ParentID{1}, " +
        "{0}Created{1}, {0}Updated{1}) SELECT {2}rowId{3}, {2}archivalId{3}, {0}ID{1}, {0}Name{1}, {0}TemplateID{1}, {0}MasterID{1}, {0}ParentID{1}, " +
        "{0}Created{1}, {0}Updated{1} FROM {0}Items{1} WHERE {0}ID{1} = {2}itemId{3}", "rowId", ID.NewID, "archivalId", archivalID, "itemId", item.ID);
      foreach (KeyValuePair<int, FieldChange> row in GetFieldRows(item.ID))
      {
        Api.Execute("INSERT INTO {0}ArchivedFields{1} ({0}RowId{1}, {0}ArchivalId{1}, {0}SharingType{1}, {0}ItemId{1}, {0}Language{1}, {0}Version{1}, " +
          "{0}FieldId{1}, {0}Value{1}, {0}Created{1}, {0}Updated{1}) VALUES ({2}rowId{3}, {2}archivalId{3}, {2}sharing{3}, {2}itemId{3}, {2}language{3}, " +
          "{2}version{3}, {2}fieldId{3}, {2}value{3}, {2}now{3}, {2}now{3})", "rowId", ID.NewID, "archivalId", archivalID, "sharing", SharingTypes[row.Key],
          "itemId", item.ID, "language", StringUtil.GetString(row.Value.Language), "version", (object)row.Value.Version ?? 0,
          "fieldId", row.Value.FieldID, "value", row.Value.Value, "now", DateTime.UtcNow);
      }
      foreach (ID child in GetChildIDs(item, context))
      {
        ArchiveTree(archivalID, new ItemDefinition(child, string.Empty, ID.Null, ID.Null), context);
      }
    }

    // Every stored value of the item, by the table (Shared, Unversioned, Versioned) that keeps it.
    private List<KeyValuePair<int, FieldChange>> GetFieldRows(ID itemID)
    {
      List<KeyValuePair<int, FieldChange>> rows = new List<KeyValuePair<int, FieldChange>>();
      for (int kind = Shared; kind <= Versioned; kind++)
      {
        using (DataProviderReader reader = Api.CreateReader("SELECT {0}FieldId{1}, {0}Value{1}" + LanguageVersionColumns[kind] + " FROM {0}" +
          FieldTables[kind] + "{1} WHERE {0}ItemId{1} = {2}itemId{3}", "itemId", itemID))
        {
          while (reader.Read())
          {
            rows.Add(new KeyValuePair<int, FieldChange>(kind, new FieldChange(ID.Parse(Api.GetGuid(0, reader)),
              kind > Shared ? Language.Parse(Api.GetString(2, reader)) : null, kind > Unversioned ? Version.Parse(Api.GetInt(3, reader)) : null,
              Api.GetString(1, reader), false)));
          }
        }
      }
      return rows;
    }

    private void InsertField(int kind, ID itemID, FieldChange field)
    {
      Api.Execute("INSERT INTO {0}" + FieldTables[kind] + "{1} ({0}Id{1}, {0}ItemId{1}, {0}FieldId{1}, {0}Value{1}, {0}Created{1}, {0}Updated{1}" +
        LanguageVersionColumns[kind] + ") VALUES ({2}id{3}, {2}itemId{3}, {2}fieldId{3}, {2}value{3}, {2}now{3}, {2}now{3}" + LanguageVersionValues[kind] + ")",
        Pairs(kind, field.Language, field.Version, "id", ID.NewID, "itemId", itemID, "fieldId", field.FieldID, "value", field.Value, "now", DateTime.UtcNow));
    }

    // The pairs given, then the language and version where the table of that kind keys its rows by them.
    private static object[] Pairs(int kind, Language language, Version version, params object[] pairs)
    {
      List<object> all = new List<object>(pairs);
      if (kind > Shared)
      {
        all.AddRange(new object[] { "language", language });
      }
      if (kind > Unversioned)
      {
        all.AddRange(new object[] { "version", version });
      }
      return all.ToArray();
    }

    private IDList GetIDs(string sql, params object[] parameters)
    {
      IDList ids = new IDList();
      using (DataProviderReader reader = Api.CreateReader(sql, parameters))
      {
        while (reader.Read())
        {
          ids.Add(ID.Parse(Api.GetGuid(0, reader)));
        }
      }
      return ids;
    }
  }
}
