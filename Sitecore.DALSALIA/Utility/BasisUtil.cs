/*
 * Gives the expected type of a table column from Schema/schema.xml. The static constructor loads
 * that file once through ScriptManager into a lookup keyed by the hash of the lower-cased
 * "table.column" text.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Script;
using Sitecore.DALSALIA.Xml;
using Sitecore.DALSALIA.Diagnostic;
using Sitecore.DALSALIA.Data.Provider.Utility;

namespace Sitecore.DALSALIA.Utility
{
  public class BasisUtil
  {
    private readonly static Hashtable basis;

    static BasisUtil()
    {
      basis = new Hashtable();       
      var xml = ScriptManager.LoadScript("Schema/schema.xml");
      var document = XElement.Parse(xml);      
      foreach (var table in document.Descendants("table"))
      {
        foreach(var column in table.Elements("column"))
          basis.Add(GetColumnHashCode(table.Attribute("name").Value,column.Attribute("name").Value),column.Attribute("type").Value);
      }
    }

    private static string GetColumnType(int hashCode)
    {
      // Returns null when no entry exists for the pair.
      return basis[hashCode] as string;
    }

    public static string GetColumnType(string table,string column)
    {
      // Case does not matter: both Items/ID and items/id hash "items.id".
      return GetColumnType(GetColumnHashCode(table,column));
    }

    private static int GetColumnHashCode(string table, string column)
    {
      return "{0}.{1}".FormatWith(table, column).ToLower().GetHashCode();
    }
  }
}
