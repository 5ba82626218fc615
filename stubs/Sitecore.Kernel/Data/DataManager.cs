// Stand-in for the CMS host's Sitecore.Data.DataManager: a database's way to its data providers. A read takes the first
// provider's answer; a write goes to the providers until one takes it, and drops the database's templates read so far.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Collections;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Data.Items;
using Sitecore.Data.Templates;
using Sitecore.Globalization;

namespace Sitecore.Data
{
  public class DataManager
  {
    private readonly Database database;

    internal DataManager(Database database)
    {
      this.database = database;
    }

    public List<string> GetPropertyKeys(string prefix)
    {
      return database.GetDataProviders().SelectMany(p => p.GetPropertyKeys(prefix, new CallContext()) ?? new List<string>()).ToList();
    }

    public string GetProperty(string name)
    {
      return Read(p => p.GetProperty(name, new CallContext()));
    }

    public bool SetProperty(string name, string value)
    {
      return Write(p => p.SetProperty(name, value, new CallContext()));
    }

    public bool RemoveProperty(string name, bool isPrefix)
    {
      return Write(p => p.RemoveProperty(name, isPrefix, new CallContext()));
    }

    internal ItemDefinition GetItemDefinition(ID itemID)
    {
      return Read(p => p.GetItemDefinition(itemID, new CallContext()));
    }

    internal ID GetParentID(ItemDefinition item)
    {
      return Read(p => p.GetParentID(item, new CallContext()));
    }

    internal IDList GetChildIDs(ItemDefinition item)
    {
      return Read(p => p.GetChildIDs(item, new CallContext())) ?? new IDList();
    }

    internal ID ResolvePath(string path)
    {
      return Read(p => p.ResolvePath(path, new CallContext()));
    }

    internal VersionUriList GetItemVersions(ItemDefinition item)
    {
      return Read(p => p.GetItemVersions(item, new CallContext())) ?? new VersionUriList();
    }

    internal FieldList GetItemFields(ItemDefinition item, VersionUri versionUri)
    {
      return Read(p => p.GetItemFields(item, versionUri, new CallContext())) ?? new FieldList();
    }

    internal TemplateCollection GetTemplates()
    {
      return Read(p => p.GetTemplates(new CallContext())) ?? new TemplateCollection();
    }

    internal bool SaveItem(ItemDefinition item, ItemChanges changes)
    {
      return Write(p => p.SaveItem(item, changes, new CallContext()));
    }

    internal bool CreateItem(ID itemID, string itemName, ID templateID, ItemDefinition parent)
    {
      return Write(p => p.CreateItem(itemID, itemName, templateID, parent, new CallContext()));
    }

    internal bool DeleteItem(ItemDefinition item)
    {
      return Write(p => p.DeleteItem(item, new CallContext()));
    }

    // The number of the version added, -1 where no provider adds it.
    internal int AddVersion(ItemDefinition item, VersionUri baseVersion)
    {
      database.Engines.TemplateEngine.Reset();
      int number = database.GetDataProviders().Select(p => p.AddVersion(item, baseVersion, new CallContext())).FirstOrDefault(n => n > 0);
      return number > 0 ? number : -1;
    }

    internal bool RemoveVersion(ItemDefinition item, VersionUri version)
    {
      return Write(p => p.RemoveVersion(item, version, new CallContext()));
    }

    internal bool RemoveVersions(ItemDefinition item, Language language, bool removeSharedData)
    {
      return Write(p => p.RemoveVersions(item, language, removeSharedData, new CallContext()));
    }

    internal bool SetBlobStream(System.IO.Stream stream, Guid blobID)
    {
      return Write(p => p.SetBlobStream(stream, blobID, new CallContext()));
    }

    internal bool MoveItem(ItemDefinition item, ItemDefinition destination)
    {
      return Write(p => p.MoveItem(item, destination, new CallContext()));
    }

    internal bool CopyItem(ItemDefinition source, ItemDefinition destination, string copyName, ID copyID)
    {
      return Write(p => p.CopyItem(source, destination, copyName, copyID, new CallContext()));
    }

    // The first SQL data provider keeps the archives.
    internal Guid ArchiveItem(ItemDefinition item, string archiveName, string originalLocation)
    {
      database.Engines.TemplateEngine.Reset();
      return database.GetDataProviders().OfType<SqlDataProvider>().First().ArchiveItem(item, archiveName, originalLocation, new CallContext());
    }

    /// <summary>
    /// Each provider call here gets a new CallContext of its own, so nothing one provider sets in
    /// it reaches the next, unlike Sitecore, where the providers of one call share a single
    /// CallContext.
    /// </summary>
    private T Read<T>(Func<DataProvider, T> call) where T : class
    {
      return database.GetDataProviders().Select(call).FirstOrDefault(result => result != null);
    }

    private bool Write(Func<DataProvider, bool> call)
    {
      database.Engines.TemplateEngine.Reset();
      return database.GetDataProviders().Any(call);
    }

    public DataSource DataSource
    {
      get { return new DataSource(this); }
    }
  }
}
