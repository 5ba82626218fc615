/*
 * Builds XML elements that describe tables and columns, putting names and types in attributes
 * under shared tag and attribute names.
 */
#region Namespace Include

using System.Xml.Linq;

using Sitecore.DALSALIA.Data;

#endregion

namespace Sitecore.DALSALIA.Xml
{
  internal class XmlUtil
  {
    public static readonly string TableTagName = "table";

    public static readonly string ColumnTagName = "column";

    public static readonly string NameAttribute = "name";

    public static readonly string TypeAttribute = "type";
    public static XElement GetTableTag(Table table)
    {
      return new XElement(TableTagName, new XAttribute(NameAttribute, table.Name));
    }

    public static XElement GetColumnTag(Column column)
    {
      // XAttribute stores the string form of the column type.
      return new XElement(ColumnTagName, new XAttribute(NameAttribute, column.Name), new XAttribute(TypeAttribute, column.Type));
    }
  }
}
