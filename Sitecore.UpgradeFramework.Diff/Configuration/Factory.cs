/*
 * Builds and caches the diff's configured objects from the one configuration section that
 * ConfigReader keeps. Instance creates the factory for the sitecorediff section on first use, and
 * GetInstance replaces it with one for another section, which drops every cache. Source and target
 * managers, presets, command filters and data providers are created through ConfigurationUtils
 * from XPath under that section. Each is kept after its first successful lookup, and a failed
 * lookup is retried on the next call. Filters and providers are handed out as clones of the cached
 * object; managers, presets, the command table and the converter list are the shared cached
 * instances.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Data;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Data.Items.SnapShot;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;
using Sitecore.Xml;

namespace Sitecore.UpgradeFramework.Diff.Configuration
{
  public class Factory
  {
    /// <summary>
    /// Set on the first Instance access or by GetInstance; the last one built is the one Instance
    /// returns.
    /// </summary>
    private static Factory instance;

    /// <summary>
    /// Cached provider objects, filled on the first GetDataProvider call; callers only ever receive
    /// clones of them.
    /// </summary>
    private IList<IDataProvider> dataproviders = null;

    private IList<DataManager> dataManagers = null;

    /// <summary>
    /// Maps element name to prototype command; SerializationCommandFactory uses the key as the XML
    /// element name and the value only for its type.
    /// </summary>
    private Dictionary<string, ICommand> commands = null;

    private DataManager sourceDataManager = null;

    private DataManager targetDataManager = null;

    private readonly ConfigReader reader;

    /// <summary>
    /// Filter prototypes keyed by exact id; these are never returned directly, only their clones.
    /// </summary>
    private Dictionary<string, ICommandFilter> commandFilters  = null;

    private List<ISnapShotConverter> snapShotConverters;

    private Factory(string configNodeName)
    {
      // Null when the section is absent or has another handler type, because as yields null
      // instead of throwing.
      reader = ConfigurationManager.GetSection(configNodeName) as ConfigReader;
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static Factory Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new Factory("sitecorediff");
        }
        return instance;
      }
    }

    internal static Factory GetInstance(string sectionName)
    {
      // Always builds a new factory, so the caches of the previous one are lost and later Instance
      // calls return this one.
      instance = new Factory(sectionName);
      return instance;
    }

    /// <summary>
    /// Gets the config node.
    /// </summary>
    /// <param name="xPath">The x path.</param>
    /// <returns></returns>
    internal XmlNode GetConfigNode(string xPath)
    {
      return ConfigurationUtils.GetConfigNode(xPath, reader);
    }

    /// <summary>
    /// Gives one clone per configured filter id, in config order; an id whose filter can't be
    /// created is left out, after GetCommandFilter traces a warning.
    /// </summary>
    internal IList<ICommandFilter> GetCommandFilters()
    {
      List<ICommandFilter> filters = new List<ICommandFilter>();
      foreach (string name in GetCommandFilterNames())
      {
        ICommandFilter commandFilter = GetCommandFilter(name);
        if (commandFilter != null)
        {
          filters.Add(commandFilter);
        }
      }
      return filters;
    }

    /// <summary>
    /// Every command type that can be written must be listed here once, or
    /// SerializationCommandFactory.SerializeCommand throws NotSupportedException; reading matches
    /// these keys ignoring case. The returned dictionary is the cache itself, so a caller's changes
    /// affect all later callers.
    /// </summary>
    public IDictionary<string, ICommand> GetSupportedCommands()
    {
      if (commands == null)
      {
        commands = new Dictionary<string, ICommand>();

        //add available commands
        commands.Add("addItemCommand", new AddItemCommand());
        commands.Add("deleteItemCommand", new DeleteItemCommand());
        commands.Add("changeItemCommand", new ChangeItemCommand());
        commands.Add("addVersionCommand", new AddVersionCommand());
        commands.Add("deleteVersionCommand", new DeleteVersionCommand());
        commands.Add("changeVersionCommand", new ChangeVersionCommand());
        commands.Add("addFieldCommand", new AddFieldCommand());
        commands.Add("deleteFieldCommand", new DeleteFieldCommand());
        commands.Add("changeFieldCommand", new ChangeFieldCommand());
        commands.Add("changePropertyCommand", new ChangePropertyCommand());
        commands.Add("deleteFolder", new DeleteFolderCommand());
        commands.Add("addFolder", new AddFolderCommand());
        commands.Add("deleteFile", new DeleteFileCommand());
        commands.Add("addFile", new AddFileCommand());
        commands.Add("changeFile", new ChangeFileCommand());
      }
      return commands;
    }

    public IList<ISnapShotConverter> GetSnapshotConverters()
    {
      if (snapShotConverters == null)
      {
        snapShotConverters = new List<ISnapShotConverter>();
        snapShotConverters.Add(new ContentDataItemConverter());
        snapShotConverters.Add(new FolderDataItemConverter());
        snapShotConverters.Add(new FileSystemDataItemConverter());
      }
      return snapShotConverters;
    }

    public DataManager GetTargetDataManager()
    {
      // Only a non-null result is cached; if the target node is missing or isn't a DataManager,
      // each call tries again and returns null.
      if (targetDataManager != null)
        return targetDataManager;

      targetDataManager = ConfigurationUtils.CreateObject("target", null, reader) as DataManager;
      return targetDataManager;
    }

    public DataManager GetSourceDataManager()
    {
      if (sourceDataManager != null)
        return sourceDataManager;

      sourceDataManager = ConfigurationUtils.CreateObject("source", null, reader) as DataManager;
      return sourceDataManager;
    }

    internal string[] GetCommandFilterNames()
    {
      return GetNames("commandfilters/filter", "id");
    }

    internal string[] GetPresetNames()
    {
      return GetNames("presets/preset", "id");
    }

    /// <summary>
    /// Predefined provider names come first, then the configured ids; a name in both lists is not
    /// merged.
    /// </summary>
    internal string[] GetDataProviderNames()
    {
      return GetProviderNames("dataproviders/dataprovider", "id");
    }

    internal IDataProvider[] GetDataProviders()
    {
      List<IDataProvider> providers = new List<IDataProvider>();
      foreach (string name in GetDataProviderNames())
      {
        IDataProvider provider = GetDataProvider(name);
        if (provider != null)
        {
          providers.Add(provider);
        }
      }
      return providers.ToArray();
    }

    internal ICommandFilter GetCommandFilter(string name)
    {
      if(commandFilters == null)
      {
        commandFilters = new Dictionary<string, ICommandFilter>();
      }

      // Unlike presets and providers, the cache lookup here is case-sensitive and the XPath uses
      // the name unchanged rather than lowercased.
      if(commandFilters.ContainsKey(name))
      {
        return commandFilters[name].Clone();
      }

      ICommandFilter filter = ConfigurationUtils.CreateObject("commandfilters/filter[@id='" + name + "']", null, reader) as ICommandFilter;
      if (filter == null)
      {
        // A failure is not cached, so each later request for the same name warns again.
        Trace.TraceWarning(string.Format("Could not instantiate command filter {0}. Filter either is not active or does not exist.", name));
        return null;
      }

      commandFilters.Add(name, filter);

      return filter.Clone();
    }

    internal DataManager GetPreset(string name)
    {
      if (dataManagers == null)
      {
        dataManagers = new List<DataManager>();
      }

      foreach(DataManager dataManager in dataManagers)
      {
        if (string.Compare(dataManager.Name,name,true)==0)
        {
          return dataManager;
        }
      }

      // The id is lowercased for the XPath, so GetPreset("Default") queries @id='default' and
      // finds nothing if the config writes the id as Default.
      DataManager configElement = ConfigurationUtils.CreateObject("presets/preset[@id='" + name.ToLower() + "']", null, reader) as DataManager;
      if(configElement != null)
      {
         dataManagers.Add(configElement);
      }
      return configElement;
    }

    internal IDataProvider GetDataProvider(string name)
    {
      if (dataproviders == null)
      {
        dataproviders = new List<IDataProvider>(GetPredefinedProviders());
      }

      foreach (IDataProvider dataprovider in dataproviders)
      {
        if (string.Compare(name, dataprovider.Name, true) == 0)
        {
          // A clone, so a caller can change its provider without touching the cached one.
          return dataprovider.Clone() as IDataProvider;
        }
      }

      IDataProvider configElement = ConfigurationUtils.CreateObject("dataproviders/dataprovider[@id='" + name.ToLower() + "']", null, reader) as IDataProvider;

      if (configElement != null)
      {
         dataproviders.Add(configElement);
      }
      // The new provider is cached, but the caller gets a clone, just as on later cache hits.
      return configElement == null ? null : configElement.Clone() as IDataProvider;
    }

    /// <summary>
    /// Gets the names.
    /// </summary>
    /// <param name="configPath">The config path.</param>
    /// <param name="nameAttribute">The name attribute.</param>
    /// <returns></returns>
    private string[] GetProviderNames(string configPath, string nameAttribute)
    {
      List<string> names = new List<string>();

      foreach (IDataProvider dataprovider in GetPredefinedProviders())
      {
        names.Add(dataprovider.Name);
      }

      names.AddRange(GetNames(configPath, nameAttribute));

      return names.ToArray();
    }

    /// <summary>
    /// Gets the names.
    /// </summary>
    /// <param name="configPath">The config path.</param>
    /// <param name="nameAttribute">The name attribute.</param>
    /// <returns></returns>
    private string[] GetNames(string configPath, string nameAttribute)
    {
      List<string> names = new List<string>();

      foreach (XmlNode node in ConfigurationUtils.GetConfigNodes(configPath, reader))
      {
        string attribute = XmlUtil.GetAttribute(nameAttribute, node);
        // Empty ids are skipped and repeats are dropped with a case-sensitive check, in first-seen
        // order: ids a, empty, A, a give a and A.
        if (attribute.Length > 0 && names.IndexOf(attribute) == -1)
        {
          names.Add(attribute);
        }
      }

      return names.ToArray();
    }

    private IList<IDataProvider> GetPredefinedProviders()
    {
      // A new empty list, so the provider cache starts empty and GetProviderNames adds no
      // predefined names.
      return new List<IDataProvider>();
    }
  }
  
}
