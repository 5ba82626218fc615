/*
 * Turns command-line text into a DbProvider and a dictionary of parameters. ParseDbProvider reads
 * a "source:connection" argument, maps the source to a DataSource value and a provider class name,
 * and builds the provider through ReflectionUtil. ParseParameters collects key=value arguments
 * from a given index onward.
 */
using System;
using System.Collections.Generic;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Attributes;
using Sitecore.DALSALIA.Diagnostic;
using Sitecore.DALSALIA.Reflection;
using Sitecore.DALSALIA.Data;

namespace Sitecore.DALSALIA.Utility
{
  public class CommandLineUtil
  {
    public static DbProvider ParseDbProvider(string arg)
    {
      return ParseDbProvider(arg, null);
    }

    public static DbProvider ParseDbProvider(string arg, IDictionary<string, string> parameters)
    {
      Assert.ArgumentNotNullOrEmpty(arg, "arg");
      // Splits at the first colon only, so colons inside the connection string stay in the second
      // part; an argument without a colon yields null.
      string[] splitted = arg.Split(new char[] { ':' },2);
      if (splitted.Length != 2)
      {
        return null;
      }

      var typeProvider = GetProviderType(splitted[0]);
      if (!typeProvider.IsBlank())
      {
        // The provider's namespace comes from the DataSourceNamespaceAttribute on the DataSource
        // enum.
        var namespaceAttribute = (DataSourceNamespaceAttribute)AttributeUtil.GetClassCustomAttribute(typeof(DataSource), typeof(DataSourceNamespaceAttribute));
        // Surrounding double quotes are trimmed from the connection string, and the parameter
        // dictionary is passed only when it holds entries.
        object[] constructorParameters = parameters == null || parameters.Count == 0 ? new object[] { splitted[1].Trim(new char[] { '"' }) } : new object[] { splitted[1].Trim(new char[] { '"' }), parameters };
        var typeName = string.Join(".", namespaceAttribute.DefaultNameSpace, typeProvider);
        // If no constructor takes both arguments, CreateObject returns null and the call is
        // retried with the connection string alone. For example, sqlserver:... parses to
        // SQLSERVER, which gives SQLSERVERProvider, and the case-insensitive type lookup matches
        // SQLServerProvider.
        return (ReflectionUtil.CreateObject(typeName, constructorParameters) ?? ReflectionUtil.CreateObject(typeName, new object[] { constructorParameters[0] })) as DbProvider;
      }

      return null;
    }

    public static IDictionary<string, string> ParseParameters(string[] args, int start)
    {
      var result = new Dictionary<string, string>();
      var i = 0;
      foreach (var arg in args)
      {
        KeyValuePair<string, string> keyValuePair;
        // Arguments before index start are skipped, and a duplicate key makes Dictionary.Add throw
        // ArgumentException.
        if (i >= start && TryParseParameter(arg, out keyValuePair))
        {
          result.Add(keyValuePair.Key, keyValuePair.Value);
        }
        i++;
      }
      return result;
    }

    public static bool TryParseParameter(string arg, out KeyValuePair<string, string> pair)
    {
      // Only the first = splits: Timeout=30 gives key timeout and value 30, and a=b=c gives value
      // b=c. Keys are lower-cased, while values are kept as written.
      var splitted = arg.Split(new[] { '=' }, 2);
      {
        if (splitted.Length == 2)
        {
          pair = new KeyValuePair<string, string>(splitted[0].ToLower(), splitted[1]);
          return true;
        }
      }
      pair = new KeyValuePair<string, string>();
      return false;
    }

    private static string GetProviderType(string dataSource)
    {
      try
      {
        // Parsing ignores case. An unknown name throws, which becomes null here and makes
        // ParseDbProvider return null.
        var source = (DataSource)Enum.Parse(typeof(DataSource), dataSource, true);
        return source + "Provider";
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
