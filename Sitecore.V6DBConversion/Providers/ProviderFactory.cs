/*
 * Keeps one prototype of each conversion provider named in the conversiontool configuration
 * section. The static constructor creates them by reflection from the type attribute of every
 * conversionproviders/provider node. A lookup walks the database's data providers in order and,
 * for each, asks the prototypes in configuration order. The first one that can handle it is
 * duplicated and initialized with that data provider, so callers get their own instance and the
 * prototypes stay untouched.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Diagnostics;
using Sitecore.Reflection;
using Sitecore.StringExtensions;

namespace Sitecore.V6DBConversion.Providers
{
  public static class ProviderFactory
  {
    private static readonly ConfigReader _configReader;
    private static readonly IList<DatabaseConversionProvider> _providers;

    /// <summary>
    /// Returns null when none of the database's data providers is handled.
    /// </summary>
    public static DatabaseConversionProvider GetProvider(Database database)
    {
      Assert.IsNotNull(database, "database");
      
      foreach (var dataProvider in database.GetDataProviders())
      {
        var provider = GetProvider(dataProvider);
        if (provider != null)
        {
          return provider;
        }
      }

      return null;
    }

    public static DatabaseConversionProvider GetProvider(DataProvider provider)
    {
      return GetProvider(provider, false);
    }

    public static DatabaseConversionProvider GetProvider(DataProvider dataProvider, bool assert)
    {
      foreach (var convertor in _providers)
      {
        if (convertor.CanHandle(dataProvider))
        {
          var instance = convertor.Duplicate();
          instance.Initialize(dataProvider);

          return instance;
        }
      }

      // With assert set, a miss throws instead of returning null.
      if (assert)
      {
        throw new InvalidOperationException("Failed to find a handler for a dataprovider");
      }

      return null;
    }

    static ProviderFactory()
    {
      // A missing or differently typed section leaves the reader null. That fails inside the try
      // below and is reported like any other configuration error.
      _configReader = ConfigurationManager.GetSection("conversiontool") as ConfigReader;
      _providers = GetConversionProviders();
    }

    private static IList<DatabaseConversionProvider> GetConversionProviders()
    {
      var convertors = new List<DatabaseConversionProvider>();
      try
      {
        XmlNode providersNode = _configReader.GetConfigNode(".");
        XmlNodeList providerNodes = providersNode.SelectNodes("conversionproviders/provider");
        Assert.IsNotNull(providerNodes, "Failed to find conversion providers definition");

        foreach (XmlNode providerNode in providerNodes)
        {
          var type = providerNode.Attributes["type"];
          Assert.IsNotNull(type, "Failed to get 'type' attribute");

          var typeName = type.Value;
          object instance = ReflectionUtil.CreateObject(typeName);

          Assert.IsTrue(instance != null, "Failed to create type '{0}'".FormatWith(typeName));
          Assert.IsTrue(instance is DatabaseConversionProvider, "Type '{0}' should inherits {1} class".FormatWith(typeName, typeof(DatabaseConversionProvider).Name));

          convertors.Add(instance as DatabaseConversionProvider);
        }
      }
      catch (Exception ex)
      {
        // Because this runs in the static constructor, callers receive the
        // ConfigurationErrorsException wrapped in a TypeInitializationException on first use of
        // the factory.
        Log.Error("Failed to read configuration", ex, typeof(ProviderFactory));
        throw new ConfigurationErrorsException("Failed to read providers", ex);
      }

      return convertors;
    }
  }
}
