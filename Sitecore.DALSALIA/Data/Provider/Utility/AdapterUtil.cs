/*
 * Filters columns out of database records and column lists for a given table, and passes the
 * remaining fields through a chain of IAdapter rewrites; IgnoreColumn entries decide which columns
 * are dropped.
 */
using System;
using System.Collections.Generic;
using Sitecore.DALSALIA.Data.Provider.Adapter;
using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;
using System.Linq;

namespace Sitecore.DALSALIA.Data.Provider.Utility
{
  public class AdapterUtil
  {
    public static DbRecord Adapt(IEnumerable<IAdapter> adapters,IEnumerable<IgnoreColumn> ignoreColumns,DbRecord record,string tableName)
    {
      // Edits go to a clone while the loop walks the original's fields, so removing or replacing
      // fields never disturbs the enumeration.
      var result = record.Clone();
      var fields = record.Fields;
      foreach (var field in fields)
      {
        if(IsIgnoreColumn(ignoreColumns,field.Column.Name.ToLower(),tableName.ToLower()))
        {
          result.RemoveField(field);
          continue;
        }
        var adapted = field;
        // Adapters run in order, each one receiving the previous one's output; with no adapters,
        // the field stays as it is.
        foreach (var adapter in adapters)
        {
          var next = adapter.Adapt(adapted, tableName);
          result.ReplaceField(adapted, next);
          adapted = next;
        }
      }
      return result;
    }

    public static IEnumerable<Column> ClearIgnoreColumns(IEnumerable<IgnoreColumn> ignoreColumns,IEnumerable<Column> columns,string tableName)
    {
      return columns.Where(c=>!IsIgnoreColumn(ignoreColumns,c.Name.ToLower(),tableName.ToLower()));
    }

    public static bool IsIgnoreColumn(IEnumerable<IgnoreColumn> ignoreColumns, string columnName, string tableName)
    {
      // Names are compared exactly, so callers pass lower-cased names and the entries must be
      // lower case. A TableName of "*" matches every table.
      return ignoreColumns.Any(s=>(s.TableName==tableName && s.ColumnName == columnName) || (s.TableName=="*"  && s.ColumnName==columnName));
    }
  }
}
