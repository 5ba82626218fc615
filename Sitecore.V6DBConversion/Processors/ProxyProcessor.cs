// Converts the IDs of virtual items. A 5.x proxy (an item under /sitecore/system/Proxies naming a "Source item") showed
// the source item, and unless "Exclude subitems" is checked its descendants, as virtual items whose IDs were the MD5 hash
// of the proxy's ID and the item's ID. In v6 a virtual item has an ID of its own, kept in the Shadows table with the proxy
// and the item it shows. Each virtual item gets its row there, and what the database keeps of the old IDs (items' parent,
// template and master, the values of its template fields and of __Masters) is rewritten to the new ones.
namespace Sitecore.V6DBConversion.Processors
{
  using System;
  using System.Collections.Generic;
  using Sitecore.Data;
  using Sitecore.Data.Items;
  using Sitecore.SecurityModel;
  using Sitecore.StringExtensions;
  using Sitecore.V6DBConversion.Providers;

  public class ProxyProcessor
  {
    internal static readonly string ProxiesPath = "/sitecore/system/Proxies";
    private static readonly ID SourceItemFieldID = ID.Parse("{C5211535-E9A7-4214-84BC-93F240A23602}");
    private static readonly ID ExcludeSubitemsFieldID = ID.Parse("{663EDEB2-9C25-4A76-BF47-28BA531F7EA8}");

    private readonly IOutput output;

    // Old virtual item ID -> its new ID, proxy and shown item.
    private readonly Dictionary<ID, ID[]> virtualItems = new Dictionary<ID, ID[]>();

    public ProxyProcessor(IOutput output)
    {
      this.output = output;
    }

    public ProcessingResult Process(Database database)
    {
      DatabaseConversionProvider provider = ProviderFactory.GetProvider(database);
      if (provider == null)
      {
        output.Info("Failed. Cannot find database conversion provider.");
        return ProcessingResult.Failed;
      }

      virtualItems.Clear();
      var fieldIDs = new List<ID> { FieldIDs.Branches };
      using (new SecurityDisabler())
      {
        Item proxies = database.GetItem(ProxiesPath);
        if (proxies == null)
        {
          output.Info("There are no proxies ('{0}'). Skipped.".FormatWith(ProxiesPath));
          return ProcessingResult.Skipped;
        }
        Utils.IterateItems(proxies, AddVirtualItems);
        Utils.IterateItems(database.GetItem("/sitecore/templates"), item =>
          {
            if (item.TemplateID == TemplateIDs.TemplateField)
            {
              fieldIDs.Add(item.ID);
            }
          });
      }

      int definitions = 0, values = 0;
      try
      {
        foreach (ID[] virtualItem in virtualItems.Values)
        {
          provider.ExecuteNonQuery("INSERT INTO {0}Shadows{1} ({0}ID{1}, {0}ProxyID{1}, {0}TargetID{1}, {0}TargetDatabase{1}) " +
            "VALUES ({2}id{3}, {2}proxyId{3}, {2}targetId{3}, {2}database{3})",
            "id", virtualItem[0], "proxyId", virtualItem[1], "targetId", virtualItem[2], "database", database.Name);
        }
        foreach (var part in new[] { DatabaseConversionProvider.ItemDefinitionPart.ParentID, DatabaseConversionProvider.ItemDefinitionPart.TemplateID,
          DatabaseConversionProvider.ItemDefinitionPart.MasterID })
        {
          definitions += provider.UpdateItemDefinition(part, ConvertID, DatabaseConversionProvider.UpdateMode.All, true);
        }
        foreach (ID fieldID in fieldIDs)
        {
          values += provider.UpdateFieldValues(fieldID, ConvertIDs, DatabaseConversionProvider.UpdateMode.All, true);
        }
      }
      catch (Exception ex)
      {
        output.Error("Failed to convert the IDs of virtual items", ex);
        return ProcessingResult.Failed;
      }

      output.Info("Virtual items: {0}; item references changed: {1}; field values changed: {2}".FormatWith(virtualItems.Count, definitions, values));
      return ProcessingResult.Successed;
    }

    private void AddVirtualItems(Item proxy)
    {
      string source = proxy[SourceItemFieldID];
      Item sourceItem = source.IsNullOrEmpty() ? null : proxy.Database.GetItem(source);
      if (sourceItem == null)
      {
        return;
      }
      Utils.ActionOnItemDelegate add = item => virtualItems[MainUtil.GetMD5Hash(proxy.ID.ToString() + item.ID)] = new[] { ID.NewID, proxy.ID, item.ID };
      if (proxy[ExcludeSubitemsFieldID] == "1")
      {
        add(sourceItem);
      }
      else
      {
        Utils.IterateItems(sourceItem, add);
      }
    }

    private Guid ConvertID(Guid value)
    {
      ID[] virtualItem;
      return virtualItems.TryGetValue(new ID(value), out virtualItem) ? virtualItem[0].Guid : value;
    }

    private string ConvertIDs(string value)
    {
      foreach (KeyValuePair<ID, ID[]> virtualItem in virtualItems)
      {
        value = value.Replace(virtualItem.Key.ToString(), virtualItem.Value[0].ToString());
      }
      return value;
    }
  }
}
