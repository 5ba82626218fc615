/*
 * Converts a SQLite-backed Sitecore database to the newer schema in a fixed order of steps. First
 * it rewrites proxy definitions. It then builds an old-to-new ID mapping from every
 * uniqueidentifier column stored as text, runs the "ConvertTables" script, converts blob values,
 * and drops the temporary tables. The other members are the SQLite-specific pieces the generic
 * base provider is built from: parameter value mapping, byte-array GUIDs, keyset paging, script
 * splitting and blob parameters. The field and item-definition update methods walk matching row
 * ids page by page and write a row back only when the caller's callback changes its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Data.SQLite;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Text;

namespace Sitecore.V6DBConversion.Providers
{
  /// <summary>
  /// The generic arguments bind the shared conversion logic to the System.Data.SQLite connection,
  /// command and parameter types and the SQLite data provider, with this class passed as the last
  /// argument.
  /// </summary>
  public class SQLiteConversionProvider : SqlConversionProvider<SQLiteConnection, SQLiteCommand, SQLiteParameter, SQLiteDataProvider, SQLiteConversionProvider>
  {
    #region Protected methods

    protected override string ScriptsFolderName
    {
      get
      {
        // Names the folder holding the SQLite variants of the named scripts used below, such as
        // "ConvertTables", "DeleteTables", "IDEnumerator" and "ConvertProxyDefinitions".
        return "SQLite";
      }
    }

    protected override ISecurityFieldConversionProvider CreateSecurityConversionProvider(SqlDataApi dataApi)
    {
      // Security field conversion is delegated to the SQL Server implementation, given the same
      // data API and this provider.
      return new SqlServerSecurityConversionProvider(dataApi, this);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Order matters here. The IDConversion table must exist before "ConvertTables" runs, because
    /// the copy SQL it is built from joins every uniqueidentifier column through that table. Any
    /// exception skips the remaining steps, is logged, and yields false; this method does not undo
    /// steps that already ran.
    /// </summary>
    public override bool UpdateDBSchema(IOutput output)
    {
      try
      {
        output.Info("Convert proxies...");
        this.ConvertProxy();

        output.Info("Creating id conversion table...");
        this.CreateIDConversionTable();

        output.Info("Converting tables & copying item data...");
        this.ExecuteScript("ConvertTables");
        output.Info("Converting blob values... ");
        this.ConvertBlobValues(output);
        output.Info("Deleting temporary tables...");
        this.ExecuteScript("DeleteTables");
        return true;
      }
      catch (Exception exception)
      {
        output.Error("Failed to upgrade the database", exception);
        return false;
      }
    }

    #endregion

    #region Protected methods declarations

    protected override IDbDataParameter CreateParameter(string name, object value)
    {
      return new SQLiteParameter
      {
        ParameterName = this.sitecoreDataApi.ParameterPrefix + name,
        Value = MapValue(value),
        Direction = ParameterDirection.Input
      };
    }

    /// <summary>
    /// An ID or Guid becomes its string form when SQLiteDataApi.GuidAsString is set, otherwise its
    /// 16-byte array. A Language becomes its name, a Version its number, and a BigString its
    /// underlying value. Anything else, including null, is passed through unchanged.
    /// </summary>
    private static object MapValue(object value)
    {
      if (value is ID)
      {
        if (SQLiteDataApi.GuidAsString)
        {
          return ((ID)value).Guid.ToString();
        }
        return ((ID)value).Guid.ToByteArray();
      }

      if (value is Guid)
      {
        if (SQLiteDataApi.GuidAsString)
        {
          return value.ToString();
        }

        return ((Guid)value).ToByteArray();
      }

      if (value is Language)
      {
        return ((Language)value).Name;
      }

      if (value is Sitecore.Data.Version)
      {
        return ((Sitecore.Data.Version)value).Number;
      }

      if (value is BigString)
      {
        return ((BigString)value).Value;
      }

      return value;
    }

    /// <summary>
    /// UpdateMode is tested as a flag set: Content adds all field tables, Archive adds
    /// "ArchivedFields", and with neither flag the method returns 0 without querying. The result is
    /// the number of rows whose value the callback actually changed.
    /// </summary>
    public override int UpdateFieldValues(ID fieldId, UpdateFieldValueDelegate updateFunction, UpdateMode updateMode, bool skipEmpty)
    {
      Assert.ArgumentNotNull(fieldId, "fieldId");
      Assert.ArgumentNotNull(updateFunction, "updateFunction");

      int totalUpdated = 0;

      var tableNames = new List<string>();
      if ((updateMode & UpdateMode.Content) > 0)
      {
        tableNames.AddRange(Tables.FieldsTables);
      }

      if ((updateMode & UpdateMode.Archive) > 0)
      {
        tableNames.Add("ArchivedFields");
      }

      string condition = "[FieldId] = @FieldId";
      if (skipEmpty)
      {
        // With skipEmpty, rows whose Value is empty or NULL are never offered to the callback.
        condition += " AND [Value] != '' AND [Value] IS NOT NULL ";
      }

      foreach (string tableName in tableNames)
      {
        string idFieldName = this.GetIDColumnName(tableName);

        string selectSql =
          @"SELECT [Value] 
                               FROM [_tableName_]
                               WHERE [_id_] = @Id
                               LIMIT 1".Replace("_tableName_", tableName).Replace("_id_", idFieldName);

        string updateSql =
          @"UPDATE [_tableName_]
                               SET [Value] = @Value
                               WHERE [_id_] = @Id".Replace("_tableName_", tableName).Replace("_id_", idFieldName);

        // The field id is bound as raw bytes through FromGuidToRaw, whatever GuidAsString says.
        var enumerator = this.GetIdEnumerator(tableName, idFieldName, condition, "FieldId", FromGuidToRaw(fieldId.ToGuid()));
        foreach (var id in enumerator)
        {
          // Each row is read and written on its own connection, so the update for one row does not
          // wait on later rows.
          using (var conn = this.GetConnection())
          {
            // The "as string" cast turns any non-string stored value into null before it reaches
            // the callback.
            var previousValue = this.ExecuteScalar(conn, selectSql, "Id", this.ConvertGuid(id)) as string;
            var newValue = updateFunction(previousValue);

            // This is string value equality, so a callback that returns equal text causes no write
            // and no count.
            if (newValue != previousValue)
            {
              this.ExecuteScalar(conn, updateSql, "Id", this.ConvertGuid(id), "Value", newValue);
              totalUpdated++;
            }
          }
        }
      }

      return totalUpdated;
    }

    protected override string GetLengthFunction(string fieldName)
    {
      return "LENGTH(" + fieldName + ")";
    }

    /// <summary>
    /// Only MasterID, TemplateID and ParentID are accepted. The column name is the enum name
    /// itself, e.g. ParentID gives "[ParentID]". Stored values are turned into Guids for the
    /// callback, and the returned Guid is written only when it differs.
    /// </summary>
    public override int UpdateItemDefinition(ItemDefinitionPart definitionPart, UpdateItemDefenitionPartDelegate updateFunction, UpdateMode updateMode, bool skipEmpty)
    {
      Assert.ArgumentNotNull(updateFunction, "updateFunction");

      if (definitionPart != ItemDefinitionPart.MasterID &&
        definitionPart != ItemDefinitionPart.TemplateID &&
        definitionPart != ItemDefinitionPart.ParentID)
      {
        throw new ArgumentException(
          "Conversion supported only for 'MasterID', 'TemplateID', and 'ParentID'",
          "definitionPart");
      }

      int totalUpdated = 0;

      var tableNames = new List<string>();
      if ((updateMode & UpdateMode.Content) > 0)
      {
        tableNames.Add("Items");
      }

      if ((updateMode & UpdateMode.Archive) > 0)
      {
        tableNames.Add("ArchivedItems");
      }

      string columnName = definitionPart.ToString();
      object emptyId = this.FromGuidToRaw(Guid.Empty);
      // With skipEmpty, rows whose column holds the byte form of Guid.Empty are excluded. The
      // "emptyId" parameter is bound even when this condition is empty.
      string condition = skipEmpty ? "([_property_] != @emptyId)".Replace("_property_", columnName) : string.Empty;

      foreach (string tableName in tableNames)
      {
        string idFieldName = this.GetIDColumnName(tableName);

        string selectSql =
@"SELECT [_property_] 
                               FROM [_tableName_]
                               WHERE [_id_] = @Id
                               LIMIT 1".Replace("_tableName_", tableName).Replace("_id_", idFieldName).Replace("_property_", columnName);

        string updateSql =
@"UPDATE [_tableName_]
                               SET [_property_] = @Value
                               WHERE [_id_] = @Id".Replace("_tableName_", tableName).Replace("_id_", idFieldName).Replace("_property_", columnName);

        var enumerator = this.GetIdEnumerator(tableName, idFieldName, condition, "emptyId", emptyId);
        foreach (var id in enumerator)
        {
          using (var conn = this.GetConnection())
          {
            var previousValue = this.ExecuteScalar(conn, selectSql, "Id", this.ConvertGuid(id));
            Guid convertedValue = this.FromRawToGuid(previousValue);
            var newValue = updateFunction(convertedValue);

            if (newValue != convertedValue)
            {
              this.ExecuteScalar(conn, updateSql, "Id", this.ConvertGuid(id), "Value", newValue);
              totalUpdated++;
            }
          }
        }
      }

      return totalUpdated;
    }

    /// <summary>
    /// Builds one INSERT…SELECT plus DROP TABLE for each table whose name ends with OldTableSuffix,
    /// copying into the table named without the suffix. For example, columns ID (uniqueidentifier)
    /// and Name give "INSERT INTO [T] ([ID], [Name]) SELECT join0.[NewId], [Name] FROM
    /// [T&lt;suffix&gt;] INNER JOIN [IDConversion] AS join0 ON join0.[OldID] = [ID]". Because the
    /// joins are inner joins, rows with an unmapped id are not copied.
    /// </summary>
    [Obsolete("To be used only only in case of changing ConvertTables.sql file")]
    protected string GenerateCopyingDataSql()
    {
      var tables = new List<string>();

      string selectTables = "SELECT [name] FROM [sqlite_master] WHERE type='table'";
      foreach (IDataReader reader in this.ExecuteReader(selectTables))
      {
        tables.Add(reader.GetString(0));
      }

      var tableUniqueIdentifierColumns = new List<Pair<string, bool>>();
      {
        var text = new StringBuilder();

        foreach (string table in tables)
        {
          if (!table.EndsWith(OldTableSuffix))
            continue;
          // The column list is reused for each table, so it is cleared before that table's columns
          // are read.
          tableUniqueIdentifierColumns.Clear();

          string sql = "PRAGMA TABLE_INFO([" + table + "])";

          foreach (IDataReader reader in this.ExecuteReader(sql))
          {
            string name = reader.GetString(1);
            string type = reader.GetString(2);

            bool isUniqueIdentifier = type.ToLower() == "uniqueidentifier";
            tableUniqueIdentifierColumns.Add(new Pair<string, bool>(name, isUniqueIdentifier));
          }

          string newTableName = table.Substring(0, table.Length - OldTableSuffix.Length);

          // begin sql insert
          text.Append("INSERT INTO [").Append(newTableName).Append("] (");

          // columns names
          for (int i = 0; i < tableUniqueIdentifierColumns.Count; i++)
          {
            if (i > 0)
            {
              text.Append(", ");
            }

            text.Append("[")
                  .Append(tableUniqueIdentifierColumns[i].Part1)
                  .Append("]");
          }

          text.Append(")\r\n");
          text.Append("SELECT ");

          // select columns
          for (int i = 0; i < tableUniqueIdentifierColumns.Count; i++)
          {
            if (i > 0)
            {
              text.Append(", ");
            }

            // Each uniqueidentifier column takes its new value from its own join alias, numbered
            // by column position.
            if (tableUniqueIdentifierColumns[i].Part2)
            {
              text.Append("join")
                  .Append(i.ToString())
                  .Append(".[NewId]");
            }
            else
            {
              text.Append("[")
                  .Append(tableUniqueIdentifierColumns[i].Part1)
                  .Append("]");
            }
          }

          text.Append("\r\nFROM [").Append(table).Append("]");

          for (int i = 0; i < tableUniqueIdentifierColumns.Count; i++)
          {
            if (tableUniqueIdentifierColumns[i].Part2)
            {
              text.Append("\r\nINNER JOIN [IDConversion] AS join").Append(i.ToString());
              text.Append(" ON join").Append(i.ToString()).Append(".[OldID] = [").Append(tableUniqueIdentifierColumns[i].Part1).Append("]");
            }
          }

          text.Append(";\r\n\r\n"); // end sql insert

          text.Append("DROP TABLE [" + table + "];\r\n\r\n");
        }

        return text.ToString();
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Mappings are first gathered into the staging table IDConversion2, which has no key because
    /// the same old id can occur in many columns. They are then copied with DISTINCT into
    /// IDConversion, keyed and indexed on OldId, and the staging table is dropped.
    /// </summary>
    private void CreateIDConversionTable()
    {
      var createTableSql = @"CREATE TABLE IDConversion2(
                            [OldId] UNIQUEIDENTIFIER,
                            [NewId] UNIQUEIDENTIFIER
                         );";

      this.ExecuteScalar(createTableSql);

      var tables = new List<string>();

      string selectTables = "SELECT [name] FROM [sqlite_master] WHERE type='table'";
      foreach (IDataReader reader in ExecuteReader(selectTables))
      {
        tables.Add(reader.GetString(0));
      }

      var columns = new List<Pair<string, string>>();

      {
        foreach (string table in tables)
        {
          // Skips the conversion tables themselves, which also have uniqueidentifier columns.
          if (table.StartsWith("IDConv"))
          {
            continue;
          }

          // Tables carrying the old-table suffix are not scanned for ids.
          if (table.EndsWith(OldTableSuffix))
          {
            continue;
          }

          string selectColumns = "PRAGMA TABLE_INFO([" + table + "])";
          foreach (IDataReader reader in this.ExecuteReader(selectColumns))
          {
            string type = reader.GetString(2);
            if (type.ToLower() != "uniqueidentifier")
            {
              continue;
            }

            string name = reader.GetString(1);
            columns.Add(new Pair<string, string>(table, name));
          }
        }

        // Filling starts only after all tables and columns have been listed.
        foreach (Pair<string, string> pair in columns)
        {
          this.FillIDConversionTable(pair.Part1, pair.Part2);
        }

        {
          var sql = @"CREATE TABLE IDConversion(
                          [OldId] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
                          [NewId] UNIQUEIDENTIFIER NOT NULL
                  );

                  INSERT INTO [IDConversion] ([OldId], [NewId])
                  SELECT DISTINCT [OldId], [NewId]
                  FROM [IDConversion2];

                  DROP TABLE [IDConversion2];
                
                  CREATE INDEX ndxIDConversionOldId ON [IDConversion] ([OldId] ASC);";
          this.ExecuteScalar(sql);
        }
      }
    }

    /// <summary>
    /// Pages through the distinct text-typed values of one column in sorted order, 5000 at a time.
    /// Each page starts after the largest value of the previous page, and the loop ends at the
    /// first empty page. Values not stored as text, such as blobs, are never read.
    /// </summary>
    private void FillIDConversionTable(string table, string column)
    {
      var ids = new List<string>();
      string lastValue = string.Empty;

      while (true)
      {
        string selectSql =
          @"SELECT DISTINCT [_fieldName_]
                           FROM [_tableName_]
                           WHERE typeof([_fieldName_]) = 'text'
                                 AND [_fieldName_] > @lastValue
                           ORDER BY [_fieldName_]
                           LIMIT 5000".Replace("_fieldName_", column).Replace("_tableName_", table);

        foreach (IDataReader reader in this.ExecuteReader(selectSql, "lastValue", lastValue))
        {
          ids.Add(reader.GetString(0));
        }

        if (ids.Count == 0)
        {
          return;
        }

        using (var conn = this.GetConnection())
        {
          // One command with two positional parameters is reused for every insert on the page,
          // with only the parameter values changed between executions.
          using (var command = this.CreateCommand(conn, "INSERT INTO [IDConversion2] ([OldId], [NewId]) VALUES (?, ?)"))
          {
            var oldParameter = new SQLiteParameter
            {
              Direction = ParameterDirection.Input
            };

            var newParameter = new SQLiteParameter
            {
              Direction = ParameterDirection.Input
            };

            command.Parameters.Add(oldParameter);
            command.Parameters.Add(newParameter);

            foreach (string id in ids)
            {
              // Strings that do not parse as an ID are not mapped, but they still advance the
              // paging position below.
              if (ID.IsID(id))
              {
                oldParameter.Value = id;
                // The old id is kept as its text form and the new id comes from ConvertGuid.
                newParameter.Value = this.ConvertGuid(id);

                command.ExecuteNonQuery();
              }
            }
          }
        }

        // Keyset paging: the last value of the sorted page becomes the strict lower bound of the
        // next query, so no value is read twice.
        lastValue = ids[ids.Count - 1];
        ids.Clear();
      }
    }

    /// <summary>
    /// Runs the "ConvertProxyDefinitions" script with four field IDs bound by name as strings.
    /// </summary>
    private void ConvertProxy()
    {
      this.ExecuteScalar(
        this.GetSql("ConvertProxyDefinitions"),
        "excludeSubitemsFieldID", "663edeb2-9c25-4a76-bf47-28ba531f7ea8",
        "proxyTypeFieldID", "e4a55896-cf58-4c9c-8284-f01b141b0e85",
        "sourceItemFieldID", "c5211535-e9a7-4214-84bc-93f240a23602",
        "fieldTypeFieldID", "ab162cc0-dc80-4abf-8871-998ee5d7ba32");
    }

    /// <summary>
    /// Lazily yields ids in pages of 512 using the "IDEnumerator" script. Its placeholders receive
    /// the page size, id column, table and an optional "AND condition". The caller's name/value
    /// pairs are followed by "LastId", which starts at the byte form of Guid.Empty and moves to the
    /// last id of each page. For example, 1100 rows give pages of 512, 512 and 76, and the short
    /// page ends the loop. With exactly 1024 rows, a third query returns 0 rows and ends it.
    /// </summary>
    protected override IEnumerable<Guid> GetIdEnumerator(string tableName, string idFieldName, string condition, params object[] conditionParameters)
    {
      // by page
      Guid[] ids = new Guid[512];
      string sql = this.GetSql("IDEnumerator");
      sql = sql.Replace("_pageSize_", 512.ToString());
      sql = sql.Replace("_id_", idFieldName);
      sql = sql.Replace("_table_", tableName);
      sql = sql.Replace("_condition_", string.IsNullOrEmpty(condition) ? string.Empty : "AND " + condition);

      var parameterList = new List<object>();
      parameterList.AddRange(conditionParameters);
      parameterList.Add("LastId");
      parameterList.Add(null);
      object[] parameters = parameterList.ToArray();

      Guid lastId = Guid.Empty;
      while (true)
      {
        // retrieve a page
        int count = 0;

        // Only the trailing LastId value changes between pages, and the parameter array is reused.
        parameters[parameters.Length - 1] = this.FromGuidToRaw(lastId);

        foreach (IDataReader row in this.ExecuteReader(sql, parameters))
        {
          Assert.IsTrue(count < 512, "Sql query returns more values that limited by page size");

          // The cast requires the reader to return Guid values for the id column.
          ids[count++] = (Guid)row.GetValue(0);
        }

        for (int i = 0; i < count; i++)
        {
          yield return ids[i];
        }

        if (count > 0)
        {
          lastId = ids[count - 1];
        }

        // we've reached the last page
        if (count != 512)
        {
          yield break;
        }
      }
    }

    /// <summary>
    /// Always produces the 16-byte form, unlike MapValue, which honours GuidAsString.
    /// </summary>
    protected override object FromGuidToRaw(Guid guid)
    {
      return guid.ToByteArray();
    }

    protected override string[] SplitScriptLines(string commandText)
    {
      // Splits on every ";", including any inside quoted text. Empty pieces between consecutive
      // separators are dropped.
      return commandText.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
    }

    protected override SQLiteParameter AddParameterWithValue(SQLiteCommand command, string name, object value)
    {
      return command.Parameters.AddWithValue(name, value);
    }

    protected override SQLiteParameter AddBlobParameter(SQLiteCommand command, string name, int size, object value)
    {
      // Blob values are bound as DbType.Binary with an explicit size.
      var blobParameter = command.Parameters.Add(name, DbType.Binary, size);
      blobParameter.Value = value;
      return blobParameter;
    }

    protected override int BlobChunkSize
    {
      get
      {
        // The chunk size comes from the underlying SQLite data provider.
        return this.sitecoreDataProvider.BlobChunkSize;
      }
    }

    #endregion
  }
}
