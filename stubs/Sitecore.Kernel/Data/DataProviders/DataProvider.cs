// Stand-in for the CMS host's Sitecore.Data.DataProviders.DataProvider: the base of the data providers a database
// reads and writes its items through. A call a provider does not override does nothing and finds nothing.
using System;
using System.Collections.Generic;
using Sitecore.Collections;
using Sitecore.Data.Items;
using Sitecore.Data.Templates;
using Sitecore.Globalization;
using Sitecore.Workflows;

namespace Sitecore.Data.DataProviders
{
  public abstract class DataProvider
  {
    // The database the provider serves (set when the database is built).
    public Database Database { get; internal set; }

    public virtual bool AddToPublishQueue(ID itemID, string action, DateTime date, CallContext context) { return false; }

    public virtual int AddVersion(ItemDefinition item, VersionUri baseVersion, CallContext context) { return -1; }

    public virtual bool ChangeTemplate(ItemDefinition item, TemplateChangeList changeList, CallContext context) { return false; }

    public virtual bool CleanupPublishQueue(DateTime to, CallContext context) { return false; }

    public virtual bool CopyItem(ItemDefinition source, ItemDefinition destination, string copyName, ID copyID, CallContext context) { return false; }

    public virtual bool CreateItem(ID itemID, string itemName, ID templateID, ItemDefinition parent, CallContext context) { return false; }

    public virtual bool DeleteItem(ItemDefinition item, CallContext context) { return false; }

    public virtual ID GetParentID(ItemDefinition item, CallContext context) { return null; }

    public virtual string GetProperty(string name, CallContext context) { return null; }

    public virtual bool SetProperty(string name, string value, CallContext context) { return false; }

    public virtual bool RemoveProperty(string name, bool isPrefix, CallContext context) { return false; }

    public virtual FieldList GetItemFields(ItemDefinition item, VersionUri versionUri, CallContext context) { return null; }

    public virtual ItemDefinition GetItemDefinition(ID itemID, CallContext context) { return null; }

    public virtual VersionUriList GetItemVersions(ItemDefinition item, CallContext context) { return null; }

    public virtual TemplateCollection GetTemplates(CallContext context) { return null; }

    public virtual bool MoveItem(ItemDefinition item, ItemDefinition destination, CallContext context) { return false; }

    public virtual bool RemoveVersion(ItemDefinition item, VersionUri version, CallContext context) { return false; }

    public virtual bool RemoveVersions(ItemDefinition item, Language language, bool removeSharedData, CallContext context) { return false; }

    public virtual bool SetBlobStream(System.IO.Stream stream, Guid blobID, CallContext context) { return false; }

    public virtual bool SaveItem(ItemDefinition item, ItemChanges changes, CallContext context) { return false; }

    public virtual IDList GetPublishQueue(DateTime from, DateTime to, CallContext context) { return null; }

    public virtual DataUri[] GetItemsInWorkflowState(WorkflowInfo info, CallContext context) { return null; }

    public virtual IDList GetChildIDs(ItemDefinition item, CallContext context) { return null; }

    public virtual ID ResolvePath(string itemPath, CallContext context) { return null; }

    public virtual ID SelectSingleID(string query, CallContext context) { return null; }

    public virtual IDList SelectIDs(string query, CallContext context) { return null; }

    public virtual List<string> GetPropertyKeys(string prefix, CallContext context) { return null; }
  }
}
