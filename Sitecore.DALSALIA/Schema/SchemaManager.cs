/*
 * Reads database structure through an IDbProvider or an open IDbConnection: existence checks,
 * table and column lists, database names, and an XML description of the schema. Provider overloads
 * open a fresh connection for each call through RunInConnection, while connection overloads expect
 * the connection to be open already. Table lists come from the ADO.NET schema collections, or from
 * OracleSchemaProvider for the custom Oracle connection. They are filtered to base tables whose
 * names are not in a fixed list. GetSchema combines these into a database element with one table
 * element per table and one column child per column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Oracle;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Data.Provider.Oracle;
using Sitecore.DALSALIA.Diagnostic;
using Sitecore.DALSALIA.Regedit;
using Sitecore.DALSALIA.Xml;
namespace Sitecore.DALSALIA.Schema
{
  public static class SchemaManager
  {
    public static bool ExistsAndIsNotEmpty(IDbProvider provider)
    {
      return ExistsAndIsNotEmpty(provider, false);
    }
    /// <summary>
    /// Any exception while opening or listing counts as false, unless throwException is set, in
    /// which case the original exception is rethrown.
    /// </summary>
    public static bool ExistsAndIsNotEmpty(this IDbProvider provider, bool throwException)
    {
      try
      {
        using (IDbConnection connection = provider.CreateConnection())
        {
          connection.Open();
          IEnumerable<Table> tables = GetTables(connection);
          // Only tables that pass the GetTables filters are counted, so a database holding only
          // views or tables from the excluded list counts as empty.
          return tables.Count() > 0;
        }
      }
      #pragma warning disable 168
      catch (Exception anythingElse)
      #pragma warning restore 168
      {
        if (!throwException)
        {
          return false;
        }

        throw;
      }
    }

    /// <summary>
    /// True when the provider's database exists and opens, whether or not it holds tables.
    /// </summary>
    public static bool IsExistOrEmpty(IDbProvider provider, bool throwException)
    {
      try
      {
        var dbProvider = provider as DbProvider;
        // Only DbProvider exposes IsExist; other providers go straight to the attempt to open.
        if (dbProvider != null)
        {
          // If the assertion throws, the catch below handles it like any other failure.
          Assert.IsTrue(dbProvider.IsExist, "The database does not exist: " + dbProvider.ConnectionString);
        }
        using (IDbConnection connection = provider.CreateConnection())
        {
          connection.Open();
          return true;
        }
      }
      catch (Exception)
      {
        if (!throwException)
        {
          return false;
        }

        throw;
      }
    }

    public static bool ContainsTable(IDbProvider provider, string name)
    {
      return provider.RunInConnection(connection => ContainsTable(connection, name));
    }

    public static bool ContainsTable(this IDbConnection connection, string name)
    {
      Assert.ArgumentNotNull(connection, "connection");

      var tables = GetTables(connection);
      // Matching goes through TableComparer, so names are compared without regard to case; for
      // example, ITEMS finds Items.
      return tables.Contains(new Table(name), new TableComparer<Table>());
    }

    public static XElement GetSchema(IDbProvider provider, string databaseName, string databaseType)
    {
        using (IDbConnection connection = provider.CreateConnection())
        {
            connection.Open();
            return GetSchema(connection, databaseName,databaseType);
        }
    }

    public static XElement GetSchema(IDbConnection connection, string databaseName, string databaseType)
    {
        var tables = GetTables(connection);
        var tagTables = new List<XElement>();
        foreach (var table in tables)
        {
            XElement tableTag = XmlUtil.GetTableTag(table);
            // Columns are read with one query per table over the same open connection.
            var columns = GetColumns(connection, table.Name);
            foreach (var column in columns)
            {
                tableTag.Add(XmlUtil.GetColumnTag(column));
            }
            tagTables.Add(tableTag);
        }
        return new XElement("database", new XAttribute("name", databaseName), new XAttribute("type", databaseType), tagTables);
    }

    private static DataRowCollection GetSchemaWithRestrictions(IDbConnection connection, string collectionName, string[] restrictionValues)
    {
      Assert.ArgumentNotNull(connection, "connection");
      Assert.ArgumentNotNull(collectionName, "collectionName");
      // Schema collections are read only from an open connection; callers open it first.
      Assert.IsTrue(connection.State == ConnectionState.Open, "Connection is not open");
      if (connection is System.Data.Common.DbConnection)
      {
        // Any ADO.NET DbConnection, SqlConnection included, uses the provider's own schema
        // collections with the given restrictions.
        return (connection as System.Data.Common.DbConnection).GetSchema(collectionName, restrictionValues).Rows;
      }
      // Other connections go to the Oracle schema reader, which takes only the collection name, so
      // restriction values are not passed on there.
      var oracleResult = GetOracleSchema(connection, collectionName,restrictionValues);
      if (oracleResult != null)
        return oracleResult;
      throw new NotSupportedException("Connection type is not supported");
    }

    private static DataRowCollection GetOracleSchema(IDbConnection connection, string collectionName, string[] restrictionValues)
    {
      if (connection is Sitecore.DALSALIA.Data.Provider.Oracle.OracleConnection)
      {
        var schemaProvider = new OracleSchemaProvider(connection as Sitecore.DALSALIA.Data.Provider.Oracle.OracleConnection);

        return schemaProvider.GetSchema(collectionName).Rows;
      }
      return null;
    }

    public static IEnumerable<Table> GetTables(IDbProvider provider)
    {
      return provider.RunInConnection(connection => GetTables(connection));
    }

    public static IEnumerable<Table> GetTables(this IDbConnection connection)
    {
      Assert.ArgumentNotNull(connection, "connection");
      DataRowCollection rows = GetSchemaWithRestrictions(connection, "Tables", null);
      // One name per line, so each name can be matched whole.
      const string analyticsTables = 
@"
TrafficByDay
VisitEvents
ValueBySource
VisitorsByLocation
VisitEventsByPage
VisitEventsByDataKey
VisitEventsByDefinition
TrafficOverview
CampaignsOverview
";
      // Stripping carriage returns leaves each name between two \n characters. The lookup wraps
      // the row's name the same way, so VisitEvents matches only its own line and not
      // VisitEventsByPage.
      var analyticsTableList = analyticsTables.Replace("\r", string.Empty);

      var result = new List<Table>();
      foreach (DataRow row in rows)
      {
          // The comparison ignores case. A table is kept only if its name is not in the list and
          // IsBaseTable accepts it.
          if (analyticsTableList.IndexOf("\n" + row["TABLE_NAME"] + "\n", 0, StringComparison.InvariantCultureIgnoreCase) < 0 && IsBaseTable(row))
          {
              result.Add(new Table(row));
          }
      }
      return result;
    }

    private static bool IsBaseTable(DataRow row)
    {
      var name = row["TABLE_NAME"].ToString();
      // A collection without a TABLE_TYPE column is treated as plain tables. Otherwise only
      // "table" or "BASE TABLE" passes, so other types such as VIEW are excluded.
      var type = row.Table.Columns.Contains("TABLE_TYPE") ? row["TABLE_TYPE"].ToString() : "table";
      // Names starting with sqlite_ are dropped whatever their type.
      return !name.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase) &&
             (type.Equals("table", StringComparison.OrdinalIgnoreCase) || type.Equals("BASE TABLE", StringComparison.OrdinalIgnoreCase));
    }

    public static IEnumerable<string> GetDatabases(IDbProvider provider)
    {
      return provider.RunInConnection(connection => GetDatabases(connection));
    }

    public static IEnumerable<string> GetDatabases(IDbConnection connection)
    {
      Assert.ArgumentNotNull(connection, "connection");
      var rows = GetSchemaWithRestrictions(connection, "Databases", null);
      var result = new List<string>();
      foreach (DataRow row in rows)
      {
        // A DATABASE_NAME value that is not a string is added as null.
        result.Add(row["DATABASE_NAME"] as string);
      }
      // The names are sorted ascending with the default string comparison before they are
      // returned.
      result.Sort();
      return result;
    }

    public static IEnumerable<string> GetSqlDatabases(string connectionString)
    {
      // Opens its own SqlConnection for the given string and disposes it after reading; the
      // returned list is already complete.
      using (var sqlConnection = new SqlConnection(connectionString))
      {
        sqlConnection.Open();
        return GetDatabases(sqlConnection);
      }
    }

    public static IEnumerable<Column> GetColumns(IDbProvider provider, string table)
    {
      return provider.RunInConnection(connection => GetColumns(connection, table));
    }

    public static IEnumerable<Column> GetColumns(IDbConnection connection, string table)
    {
      Assert.ArgumentNotNull(connection, "connection");
      Assert.IsTrue(connection.State == ConnectionState.Open, "Connection is not open");
      IDbCommand command = connection.CreateCommand();
      // The table name goes into the query text as given. Only the reader's metadata is used, and
      // each column is reported with its CLR type name, such as System.String.
      command.CommandText = "SELECT * FROM " + table;
      using (IDataReader reader = command.ExecuteReader())
      {
        var list = new List<Column>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
          list.Add(new Column(reader.GetName(i), reader.GetFieldType(i).ToString()));
        }
        return list;
      }
    }

    /// <summary>
    /// Opens a new connection, passes it to f and disposes it when f returns, so f must build its
    /// full result before returning; a lazily evaluated sequence would run after the connection has
    /// closed.
    /// </summary>
    public static T RunInConnection<T>(this IDbProvider provider, Func<IDbConnection, T> f)
    {
      using (IDbConnection connection = provider.CreateConnection())
      {
        connection.Open();
        return f(connection);
      }
    }
  }
}
