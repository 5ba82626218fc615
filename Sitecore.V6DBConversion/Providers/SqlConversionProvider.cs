/*
 * Base of the SQL conversion providers: subclasses name the ADO.NET connection, command and
 * parameter types, the Sitecore data provider they handle and the script folder, and supply the
 * dialect pieces (parameters, blob chunk size, length function, script splitting). Initialize must
 * run first: it takes the data provider's SqlDataApi, which formats every command and serves the
 * readers, and adds the security field aspect. UpdateDBSchema runs the folder's SQL files and
 * rewrites the old blob values into the Blobs table. The update methods page through row IDs, read
 * each value, pass it to a delegate and write back changed values, each command on its own
 * connection unless one is passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.IO;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;

namespace Sitecore.V6DBConversion.Providers
{
  /// <summary>
  /// CanHandle accepts only a TDataProvider and Duplicate makes a fresh TConversionProvider, so
  /// each subclass closes these parameters over its own types.
  /// </summary>
  public abstract class SqlConversionProvider<TConnection, TCommand, TParameter, TDataProvider, TConversionProvider> : DatabaseConversionProvider
    where TConnection : IDbConnection, new()
    where TCommand : IDbCommand, new()
    where TParameter : IDbDataParameter, new()
    where TDataProvider : DataProvider
    where TConversionProvider : DatabaseConversionProvider, new()
  {
    #region Properties

    /// <summary>
    /// Comes from the data API taken in Initialize, so it is not available before that.
    /// </summary>
    protected string ConnectionString
    {
      get
      {
        return sitecoreDataApi.ConnectionString;
      }
    }

    #endregion

    #region Fields

    /// <summary>
    /// GetOldTableName adds it: "SharedFields" becomes "SharedFieldsOld", the kind of table
    /// ConvertBlobValues reads.
    /// </summary>
    protected const string OldTableSuffix = "Old";
    protected SqlDataApi sitecoreDataApi;
    protected TDataProvider sitecoreDataProvider;
    /// <summary>
    /// Script text keyed by physical path, filled by GetSql for the life of this instance.
    /// </summary>
    private readonly Dictionary<string, string> scripts = new Dictionary<string, string>();

    #endregion

    protected abstract string ScriptsFolderName { get; }

    protected abstract TParameter AddBlobParameter(TCommand command, string name, int size, object value);

    protected abstract TParameter AddParameterWithValue(TCommand command, string name, object value);

    /// <summary>
    /// Buffer size of SetBlobStream: each chunk read becomes one row of the Blobs table.
    /// </summary>
    protected abstract int BlobChunkSize { get; }

    protected abstract ISecurityFieldConversionProvider CreateSecurityConversionProvider(SqlDataApi dataApi);

    /// <summary>
    /// Wraps a column expression in the dialect's length call, used by the skipEmpty filter of
    /// UpdateFieldValues.
    /// </summary>
    protected abstract string GetLengthFunction(string fieldName);

    #region Protected methods

    protected virtual void BeforeUpdateDBSchema(IOutput output)
    {
    }

    #region Database conversion methods

    /// <summary>
    /// The steps run in order. ConvertBlobValues reads the tables with the Old suffix, so it comes
    /// before the script reported as deleting temporary tables. Any exception stops the sequence,
    /// is written to output and gives false; steps already run are not undone here.
    /// </summary>
    public override bool UpdateDBSchema(IOutput output)
    {
      try
      {
        BeforeUpdateDBSchema(output);
        output.Info("Converting tables & copying item data...");
        ExecuteScript("ConvertTables");

        output.Info("Converting blob values... ");
        ConvertBlobValues(output);

        output.Info("Converting proxy...");
        // The whole script goes as one command, not split as in ExecuteScript, and its result is
        // ignored.
        ExecuteScalar(GetSql("ConvertProxyDefinitions"));

        output.Info("Deleting temporary tables...");
        ExecuteScript("DeleteTables");

        AfterUpdateDBSchema(output);
      }
      catch (Exception ex)
      {
        output.Error("Failed to upgrade the database", ex);
        return false;
      }

      return true;
    }

    protected virtual void AfterUpdateDBSchema(IOutput output)
    {
    }


    /// <summary>
    /// Parameters come as alternating names and values: ("id", a, "db", b) adds two parameters. An
    /// odd count fails the assertion, and a pair whose name is null is skipped.
    /// </summary>
    protected virtual void ParseParameters(TCommand command, object[] parameters)
    {
      Assert.ArgumentNotNull(command, "command");
      if (parameters == null || parameters.Length == 0)
        return;

      Assert.IsTrue(parameters.Length%2 == 0, "Bad parameters count");
      for (int i = 0; i < parameters.Length/2; i++)
      {
        object pName = parameters[i*2];
        object pValue = parameters[i*2 + 1];

        if (pName != null)
        {
          IDbDataParameter param = CreateParameter(pName.ToString(), pValue);
          command.Parameters.Add(param);
        }
      }
    }

    #endregion

    #endregion

    #region Public methods

    public override bool CanHandle(DataProvider dataProvider)
    {
      return dataProvider is TDataProvider;
    }

    public override DatabaseConversionProvider Duplicate()
    {
      return new TConversionProvider();
    }

    #endregion

    #region Private methods

    #region Command execution

    /// <summary>
    /// Opens and disposes a connection of its own for this one command.
    /// </summary>
    protected object ExecuteScalar(string commandText, params object[] parameters)
    {
      using (IDbConnection connection = GetConnection())
        return ExecuteScalar((TConnection)connection, commandText, parameters);
    }

    protected object ExecuteScalar(TConnection connection, string commandText, params object[] parameters)
    {
      using (IDbCommand cmd = CreateCommand(connection, commandText, parameters))
        return cmd.ExecuteScalar();
    }


    /// <summary>
    /// Returns the number of rows affected, as reported by the command.
    /// </summary>
    public override int ExecuteNonQuery(string commandText, params object[] parameters)
    {
      using (TConnection conn = GetConnection())
      {
        return ExecuteNonQuery(conn, commandText, parameters);
      }
    }

    protected int ExecuteNonQuery(TConnection connection, string commandText, params object[] parameters)
    {
      using (TCommand command = CreateCommand(connection, commandText, parameters))
      {
        PrintParameters(command);
        return command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Nothing runs until the result is enumerated. Every step yields the same reader moved to the
    /// next row, so values must be read before moving on. The connection stays open until
    /// enumeration ends or is disposed.
    /// </summary>
    protected IEnumerable<IDataReader> ExecuteReader(string commandText, params object[] parameters)
    {
      using (TConnection conn = GetConnection())
      using (TCommand command = CreateCommand(conn, commandText, parameters))
      using (IDataReader reader = command.ExecuteReader())
        while (reader.Read())
          yield return reader;
    }

    private static void PrintParameters(TCommand command)
    {
    }

    #endregion

    protected TConnection CreateConnection()
    {
      TConnection result = new TConnection();
      result.ConnectionString = ConnectionString;

      return result;
    }

    /// <summary>
    /// Builds the parameter without adding it to the command.
    /// </summary>
    protected TParameter CreateParameter(TCommand command, string name, object value)
    {
      TParameter result = new TParameter();
      result.ParameterName = name;
      result.Value = value;

      return result;
    }

    /// <summary>
    /// Returns an opened connection that the caller must dispose.
    /// </summary>
    protected TConnection GetConnection()
    {
      TConnection result = CreateConnection();

      result.Open();

      return result;
    }

    protected abstract IDbDataParameter CreateParameter(string name, object value);

    protected TCommand CreateCommand(IDbConnection connection, string commandText, params object[] parameters)
    {
      try
      {
        // The data API fills placeholders such as {0}Name{1} and {2}param{3}; text that raises
        // FormatException is used as it is.
        commandText = sitecoreDataApi.Format(commandText);
      }
      catch (FormatException)
      {
      }

      TCommand result = new TCommand();
      result.Connection = connection;
      result.CommandText = commandText;
      result.CommandType = CommandType.Text;
      // The timeout is Settings.DefaultSQLTimeout in whole seconds.
      result.CommandTimeout = GetCommandTimeout();

      ParseParameters(result, parameters);
      return result;
    }

    private static int GetCommandTimeout()
    {
      return (int) Settings.DefaultSQLTimeout.TotalSeconds;
    }

    #endregion

    public override void Initialize(DataProvider dataProvider)
    {
      Assert.ArgumentNotNull(dataProvider, "dataProvider");
      // Only an SqlDataProvider is accepted; the cast below also requires a TDataProvider.
      Assert.ArgumentCondition(dataProvider is SqlDataProvider, "dataProvider", "Data provider should inherits SqlDataProvider");

      sitecoreDataProvider = (TDataProvider)dataProvider;

      // Obtain Sql Api through reflection
      PropertyInfo property = typeof (SqlDataProvider).GetProperty("Api", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
      // The Api property is not public, so it is read by reflection. Every command, reader and
      // format call of this class goes through the value stored here.
      sitecoreDataApi = (SqlDataApi) property.GetValue(sitecoreDataProvider, null);

      // The security field aspect is built over the same data API; ConvertSecurityPage asks for it
      // with GetAspect.
      AddAspect(CreateSecurityConversionProvider(sitecoreDataApi));
    }

    public virtual bool IsOldDatabase()
    {
      string sql = GetSql("IsOldDatabase");
      object result = ExecuteScalar(sql);
      // A result of 1 means not converted. Any other value means converted, including a database
      // null that prints as empty; only a null result throws.
      if (result != null)
      {
        int value;
        return int.TryParse(result.ToString(), out value) && value == 1;
      }
      throw new NotSupportedException("Script " + "IsOldDatabase" + " returns incorect result, 0 or 0 is expected");
    }

    public override DatabaseStatus GetDatabaseStatus()
    {
      return IsOldDatabase() ? DatabaseStatus.NotConverted : DatabaseStatus.Converted;
    }

    protected byte[] ConvertGuid(Guid guid)
    {
      return guid.ToByteArray();
    }

    protected byte[] ConvertGuid(string guid)
    {
      return new Guid(guid).ToByteArray();
    }

    #region Tools

    protected string GetSql(string name)
    {
      // Scripts are looked up at /sitecore/admin/upgrade/{ScriptsFolderName}/{name}.sql under the
      // site.
      var fullName = "/sitecore/admin/upgrade/{0}/{1}.sql".FormatWith(ScriptsFolderName, name);

      var pathToScript = FileUtil.MapPath(fullName);

      // The file must exist on every call, even when its text is cached.
      Assert.IsTrue(File.Exists(pathToScript), "Cannot find file '{0}'".FormatWith(pathToScript));
      if (scripts.ContainsKey(pathToScript))
        return scripts[pathToScript];

      try
      {
        using (FileStream fileStream = File.OpenRead(pathToScript))
        {
          string script = new StreamReader(fileStream).ReadToEnd();
          scripts.Add(pathToScript, script);

          return script;
        }
      }
      catch (Exception ex)
      {
        // Read errors are wrapped with the path; a missing file fails the assertion above instead.
        throw new Exception("Cannot open a file '{0}'".FormatWith(pathToScript), ex);
      }
    }

    protected virtual void InsertBlob(Guid blobId, byte[] value, int size, int index, DateTime created)
    {
      byte[] chunk = new byte[size];
      // Only the first size bytes are copied, since the buffer is reused and the last chunk is
      // usually shorter. With a chunk size of 1000, a 2500-byte blob gives rows of index 0, 1 and
      // 2 holding 1000, 1000 and 500 bytes.
      Array.Copy(value, chunk, size);

      string sql = "INSERT INTO {0}Blobs{1}({0}Id{1}, {0}BlobId{1}, {0}Index{1}, {0}Created{1}, {0}Data{1}) VALUES({2}newIdAAA{3}, {2}blobIdAAA{3}, {2}indexAAA{3}, {2}createdAAA{3}, {2}dataAAA{3})";
      // Every chunk row gets a new row ID; the chunks of one blob share BlobId and Created and
      // differ by Index.
      ExecuteNonQuery(sql,

                      "newIdAAA", ID.NewID, "blobIdAAA", blobId, "indexAAA", index, "createdAAA", created, "dataAAA", chunk);
    }

    /// <summary>
    /// Splits a script into the commands that ExecuteScript runs one by one.
    /// </summary>
    abstract protected string[] SplitScriptLines(string commandText);

    protected void ExecuteScript(string scriptName, params object[] parameters)
    {
      try
      {
        string commandText = GetSql(scriptName);
        string[] parts = SplitScriptLines(commandText);

        // All commands of the script share one connection and run in order. A failure is logged
        // with the script name and rethrown, so UpdateDBSchema reports it.
        using (TConnection conn = GetConnection())
        {
          foreach (var str in parts)
          {
            ExecuteNonQuery(conn, str);
          }
        }
      }
      catch (Exception)
      {
        Log.Error("Script {0} failed".FormatWith(scriptName), this);
        throw;
      }
    }

    /// <summary>
    /// Kept in Context.Items rather than on the instance, together with CachedBlobData; it is
    /// Guid.Empty when nothing was cached.
    /// </summary>
    protected Guid LastProcessedRow
    {
      get
      {
        return (Guid)(Context.Items["Blob.LastProcessedRow"] ?? Guid.Empty);
      }
      set
      {
        Context.Items["Blob.LastProcessedRow"] = value;
      }
    }

    protected byte[] CachedBlobData
    {
      get
      {
        return (byte[])Context.Items["Blob.CachedBlobData"];
      }
      set
      {
        Context.Items["Blob.CachedBlobData"] = value;
      }
    }

    protected Stream GetBlobStream(string tableName, Guid rowId, long size)
    {
      // The parts are read lazily: GetBlobParts runs only as the merger is read, one part at a
      // time.
      return new ReadStreamMerger(GetBlobParts(tableName, rowId, size));
    }

    protected IEnumerable<Stream> GetBlobParts(string tableName, Guid rowId, long size)
    {
      if (CachedBlobData != null)
      {
        // Reading the same row again reuses the cached bytes without a query; any other row drops
        // the cache.
        if (rowId == LastProcessedRow)
        {
          yield return new MemoryStream(CachedBlobData);
          yield break;
        }

        CachedBlobData = null;
      }

      const int maxSize = 1024 * 1024 * 3 / 2; // 1.5 Mb

      // A value under this size is read in one query and cached for a repeat read of the same row.
      // A larger one is read in parts that are not cached.
      if (size < maxSize)
      {
        LastProcessedRow = rowId;
        CachedBlobData = ReadBlob(tableName, rowId, 0, size);
        yield return new MemoryStream(CachedBlobData);
      }
      else
      {
        // 1 mb - base64 mb is 1,333
        const long partSize = 1024 * 1024;

        // Ceiling division: a size of 2500000 gives (2500000 + 1048575) / 1048576 = 3 parts, of
        // 1048576, 1048576 and 402848.
        long blockCount = (size + partSize - 1) / partSize;

        for (int i = 0; i < blockCount; i++)
        {
          long position = i * partSize;
          // Every part but the last is full; the last takes what remains.
          long len = (i < blockCount - 1) 
            ? partSize 
            : size - partSize * (blockCount - 1);

          // ReadBlob decodes each part on its own. partSize is a multiple of 4, so when size
          // counts base64 characters each part holds whole base64 groups.
          byte[] data = ReadBlob(tableName, rowId, position, len);
          
          yield return new MemoryStream(data);
        }
      }
    }

    private byte[] ReadBlob(string tableName, Guid rowId, long offset, long len)
    {
      // The table name replaces _table_. The script's first column must hold base64 text, which is
      // decoded below.
      var sql = GetSql("ReadBlob").Replace("_table_", tableName);

      using (var conn = GetConnection())
      using (var command = CreateCommand(conn, sql))
      {
        // Offsets here count from 0 and the script's position from 1, hence the + 1.
        AddParameterWithValue(command, "position", offset + 1);
        AddParameterWithValue(command, "len", len);
        AddParameterWithValue(command, "id", FromGuidToRaw(rowId));

        using (IDataReader reader = command.ExecuteReader())
        {
          Assert.IsNotNull(reader, "Failed to get a reader");
          // A missing row fails the assertion rather than giving an empty part.
          Assert.IsTrue(reader.Read(), "Failed to read blob data"); // > 0 records read

          return Convert.FromBase64String(reader.GetString(0));
        }
      }
    }

    /// <summary>
    /// Obtains 'Id', 'BlobId' pairs
    /// </summary>
    protected List<Pair<Guid, Guid>> GetBlobValues(string tableName, IOutput output)
    {
      // Each pair is (row ID in the old table, new blob ID). Each row's value is copied into the
      // Blobs table under the new ID while this reader stays open, since each chunk insert opens
      // its own connection.
      var result = new List<Pair<Guid, Guid>>();
      // there is no access to context from DataProvider in v6
      var context = new CallContext(null, 0);

      string sql = GetSql("GetBlobValues");
      string formattedSql = sql.Replace("_table_", tableName);

      using (TConnection conn = GetConnection())
      using (TCommand command = CreateCommand(conn, formattedSql))
      using (IDataReader reader = command.ExecuteReader())
      {
        if (reader != null)
        {
          while (reader.Read())
          {
            // Rows with a null ID or length are skipped.
            if (reader.IsDBNull(0) || reader[0] == null || reader.IsDBNull(1) || reader[1] == null)
              continue;

            Guid guid;
            long length = 0;
            object lengthValue;
            try
            {
              guid = FromRawToGuid(reader.GetValue(0));
              lengthValue = reader.GetValue(1);
              // A length that does not parse stays 0, and the row is still copied with that size.
              if (lengthValue == null || !long.TryParse(lengthValue.ToString(), out length))
              {
                output.Warn("Cannot convert {0} to Int64, 0 is used instead".FormatWith(lengthValue));
              }
            }
            catch (InvalidCastException ex)
            {
              // A raw ID that cannot be cast is reported and its row skipped.
              output.Error("Cannot cast command output parameter", ex);
              continue;
            }

            using (Stream stream = GetBlobStream(tableName, guid, length))
            {
              Guid blobId = Guid.NewGuid();
              // The CallContext goes only to SetBlobStream, which asserts it is not null.
              SetBlobStream(stream, blobId, context);

              var pair = new Pair<Guid, Guid>(guid, blobId);
              result.Add(pair);
            }
          }
        }
      }
      return result;
    }

    protected virtual void DeleteBlob(Guid blobId)
    {
      ExecuteNonQuery("DELETE FROM {0}Blobs{1} WHERE {0}BlobId{1} = {2}blobId{3}", "blobId", blobId);
    }

    protected virtual bool SetBlobStream(Stream stream, Guid blobId, CallContext context)
    {
      Assert.ArgumentNotNull(stream, "stream");
      Assert.ArgumentNotNull(context, "context");

      // Rows already under this blob ID are deleted first, so a rewrite replaces rather than
      // appends; for the fresh IDs of GetBlobValues nothing matches.
      DeleteBlob(blobId);

      DateTime created = DateTime.UtcNow;
      int index = 0;

      // Only seekable streams are rewound; ReadStreamMerger cannot seek and is read from where it
      // stands.
      if (stream.CanSeek)
        stream.Seek(0, SeekOrigin.Begin);

      var chunkSize = BlobChunkSize;
      byte[] buffer = new byte[chunkSize];
      int size = stream.Read(buffer, 0, chunkSize);
      // Reading stops at the first read of 0 bytes, and the method returns true whenever it
      // completes.
      while (size > 0)
      {
        InsertBlob(blobId, buffer, size, index, created);
        size = stream.Read(buffer, 0, chunkSize);
        index++;
      }

      return true;
    }

    protected void ConvertBlobValues(IOutput output)
    {
      // foreach field table copy all non empty blob values into dedicated field

      foreach (string table in Tables.FieldsTables)
      {
        // Load all blob values
        string tableName = GetOldTableName(table);

        // All pairs of a table are gathered, their blobs already written, before any field is
        // changed.
        List<Pair<Guid, Guid>> blobIds = GetBlobValues(tableName, output);

        using (TConnection conn = GetConnection())
        {
          foreach (Pair<Guid, Guid> blobInfo in blobIds)
          {
            // Update each record in a table
            string sql = GetSql("SetFieldValue").Replace("_table_", table).Replace("_id_", GetIDColumnName(table));

            // The row with the same ID in the new table gets the blob ID as its Value, as a Guid
            // string. After the first row the script text comes from the cache.
            ExecuteNonQuery(conn, sql, "Value", blobInfo.Part2.ToString(), "Id", FromGuidToRaw(blobInfo.Part1));
          }
        }
      }
    }

    protected static string GetOldTableName(string tableName)
    {
      return tableName + OldTableSuffix;
    }

    /// <summary>
    /// Form in which IDs are sent to the database; the default sends the Guid as it is, and
    /// FromRawToGuid reads them back.
    /// </summary>
    protected virtual object FromGuidToRaw(Guid guid)
    {
      return guid;
    }

    public override int UpdateFieldValues(ID fieldId, UpdateFieldValueDelegate updateFunction, UpdateMode updateMode,
                                          bool skipEmpty)
    {
      Assert.ArgumentNotNull(fieldId, "fieldId");
      Assert.ArgumentNotNull(updateFunction, "updateFunction");

      int result = 0;

      List<string> tableNames = new List<string>();
      // UpdateMode is a set of flags: Content selects every table of Tables.FieldsTables, Archive
      // adds ArchivedFields, and both select all of them.
      if ((updateMode & UpdateMode.Content) > 0)
        tableNames.AddRange(Tables.FieldsTables);
      if ((updateMode & UpdateMode.Archive) > 0)
        tableNames.Add("ArchivedFields");

      // The field ID goes into the SQL as a literal between {4} marks rather than as a parameter,
      // because the condition becomes part of the IDEnumerator script text.
      string condition = "{0}FieldId{1} = {4}" + FromGuidToRaw(fieldId.Guid) + "{4}";

      // With skipEmpty, NULL and zero-length values are excluded in SQL, before the delegate sees
      // them.
      if (skipEmpty)
        condition = condition + " AND {0}Value{1} IS NOT NULL AND " + GetLengthFunction("{0}Value{1}") + " > 0";

      foreach (string tableName in tableNames)
      {
        string idFieldName = GetIDColumnName(tableName);

        var ids = GetIdEnumerator(tableName, idFieldName, condition);

        foreach (Guid id in ids)
        {
          // One query per row; a value that is not a string, such as a database null, reaches the
          // delegate as null.
          string oldValue = GetFieldValue(tableName, "Value", id) as string;
          string newValue = updateFunction(oldValue);

          // Only a changed value is written and counted; string comparison here is by value.
          if (newValue != oldValue)
          {
            SetFieldValue(tableName, "Value", id, newValue);
            result++;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Updates values of Link, Image and Html fields
    /// </summary>
    public override int UpdateFieldValues(UpdateFieldValueDelegate2 updateFunction, bool skipEmpty, string type)
    {
      Assert.ArgumentNotNull(updateFunction, "updateFunction");

      int result = 0;

      // Selects value rows from all four field tables. A row qualifies when its field's ID is the
      // item of a SharedFields row matching the type condition. The columns are row ID, value,
      // table name, field ID, item ID and language, with a null language for shared rows.
      string sql = @"select {0}" + GetIDColumnName("SharedFields") + @"{1}, {0}Value{1}, {4}SharedFields{4},
{0}FieldId{1}, {0}ItemId{1}, null from {0}SharedFields{1} where {0}FieldId{1} in(
select {0}ItemId{1} from {0}SharedFields{1} where _condition_
)
union all
select {0}" + GetIDColumnName("VersionedFields") + @"{1}, {0}Value{1}, {4}VersionedFields{4},
{0}FieldId{1}, {0}ItemId{1}, {0}Language{1} from {0}VersionedFields{1} where {0}FieldId{1} in(
select {0}ItemId{1} from {0}SharedFields{1} where _condition_
)
union all
select {0}" + GetIDColumnName("UnversionedFields") + @"{1}, {0}Value{1}, {4}UnversionedFields{4},
{0}FieldId{1}, {0}ItemId{1}, {0}Language{1} from {0}UnversionedFields{1} where {0}FieldId{1} in(
select {0}ItemId{1} from {0}SharedFields{1} where _condition_
)
union all
select {0}RowId{1}, {0}Value{1}, {4}ArchivedFields{4},
{0}FieldId{1}, {0}ItemId{1}, {0}Language{1} from  {0}ArchivedFields{1} where {0}FieldId{1} in(
select {0}ItemId{1} from {0}SharedFields{1} where _condition_
)";

      string condition;
      switch (type)
      {
        case "Html":
          // Values are lowercased before comparison, so case is ignored; Html takes both 'html'
          // and 'rich text'.
          condition = "lower(" + FromBlob("{0}Value{1}") + ")='html' or lower(" + FromBlob("{0}Value{1}") + ")='rich text'";
          break;
        case "Link":
          condition = "lower(" + FromBlob("{0}Value{1}") + ")='link'";
          break;
        case "Image":
          condition = "lower(" + FromBlob("{0}Value{1}") + ")='image'";
          break;
        default:
          condition = null;
          break;
      }

      // Any other type leaves the condition null and fails here.
      Assert.IsNotNull(condition, "Improper type in UpdateFieldValues. Html, Link or Image expected");

      sql = sql.Replace("_condition_", condition);

      // Values to update
      var toUpdate = new List<FieldDataItem>();

      // Changes are collected first and written after the reader is closed, so no update runs
      // while this reader is open.
      using (DataProviderReader reader = sitecoreDataApi.CreateReader(sql))
      {
        while (reader.Read())
        {
          // With skipEmpty, null and empty values never reach the delegate.
          if (!skipEmpty || (!reader.InnerReader.IsDBNull(1) && !String.IsNullOrEmpty(reader.InnerReader.GetString(1))))
          {
            object id = reader.InnerReader.GetValue(0);
            string value = reader.InnerReader.IsDBNull(1) ? null : reader.InnerReader.GetString(1);
            string tableName = reader.InnerReader.GetString(2);

            // The delegate and the logger learn that a row is archived from its table name alone.
            bool isArchive = tableName == "ArchivedFields";

            if (IsDebugEnabledForLog)
            {
              var fieldId = FromRawToGuid(reader.InnerReader.GetValue(3));
              var itemId = FromRawToGuid(reader.InnerReader.GetValue(4));
              var language = (reader.InnerReader.GetValue(5) ?? string.Empty).ToString();

              LogFieldConversion(itemId, fieldId, language, isArchive);
            }

            bool changed;
            string newValue = updateFunction(value, out changed, isArchive);

            if (changed)
            {
              // ItemId holds the row's ID column, not the item ID. SetFieldValue matches it
              // against the same column, which for ArchivedFields is RowId.
              var item = new FieldDataItem
              {
                ItemId = FromRawToGuid(id),
                TableName = tableName,
                Value = newValue
              };

              toUpdate.Add(item);

              // Counts what the delegate reports as changed, whether or not the text differs.
              result++;
            }
          }
        }
      }

      foreach (var item in toUpdate)
      {
        SetFieldValue(item.TableName, "Value", item.ItemId, item.Value);
      }

      return result;
    }

    /// <summary>
    /// Dialect hook for using a value column in a text comparison; the default leaves the
    /// expression unchanged.
    /// </summary>
    protected virtual string FromBlob(string statement)
    {
      return statement;
    }

    private class FieldDataItem
    {
      public Guid ItemId { get; set; }

      public string Value { get; set; }

      public string TableName { get; set; }
    }

    public override int UpdateItemDefinition(
      ItemDefinitionPart definitionPart, UpdateItemDefenitionPartDelegate updateFunction, UpdateMode updateMode, bool skipEmpty)
    {
      // Only these three are supported, because the part's name is used as the column name.
      Assert.ArgumentCondition(
        (definitionPart == ItemDefinitionPart.MasterID) || (definitionPart == ItemDefinitionPart.ParentID) ||
        (definitionPart == ItemDefinitionPart.TemplateID),
        "definitionPart",
        "Only MasterID, ParentID, and TemplateID are supported");

      Assert.ArgumentNotNull(updateFunction, "updateFunction");

      int result = 0;

      List<string> itemTables = new List<string>();

      if ((updateMode & UpdateMode.Content) > 0)
        itemTables.Add("Items");
      if ((updateMode & UpdateMode.Archive) > 0)
        itemTables.Add("ArchivedItems");

      string property = definitionPart.ToString();
      // With skipEmpty, the query leaves out rows whose column equals Guid.Empty.
      string condition = "({0}_property_{1} != {4}" + FromGuidToRaw(Guid.Empty) + "{4})";
      var filter = condition.Replace("_property_", property);

      string query = skipEmpty ? filter : string.Empty;

      foreach (string tableName in itemTables)
      {
        string idName = GetIDColumnName(tableName);

        var ids = GetIdEnumerator(tableName, idName, query);

        foreach (Guid id in ids)
        {
          // A missing row reads as null and becomes Guid.Empty through FromRawToGuid.
          Guid oldValue = FromRawToGuid(GetFieldValue(tableName, property, id));
          Guid newValue = updateFunction(oldValue);

          if (newValue != oldValue)
          {
            SetFieldValue(tableName, property, id, newValue);
            result++;
          }
        }
      }

      return result;
    }

    protected void SetFieldValue(string tableName, string columnName, Guid entryId, object value)
    {
      if (value == null)
        value = "";

      string sql = @"UPDATE {0}_tableName_{1} SET {0}_column_{1} = {2}Value{3} WHERE {0}_id_{1} = {2}Id{3}";
      // The ID column comes from GetIDColumnName, so the same entry ID works for item, archive and
      // field tables alike.
      sql = sql.Replace("_id_", GetIDColumnName(tableName));
      sql = sql.Replace("_tableName_", tableName);
      sql = sql.Replace("_column_", columnName);

      ExecuteNonQuery(sql, "Value", value, "Id", entryId);
    }

    protected virtual IEnumerable<Guid> GetIdEnumerator(string tableName, string idFieldName, string condition,
                                                        params object[] conditionParameters)
    {
      // Keyset paging: each query takes at most 512 IDs and gets the last ID of the previous page
      // as LastId, starting from Guid.Empty.
      const int pageSize = 512;
      var result = new Guid[pageSize];
      // The condition is added after AND, so it must be a bare predicate; an empty one adds
      // nothing.
      string sql = GetSql("IDEnumerator")
        .Replace("_pageSize_", pageSize.ToString())
        .Replace("_condition_", string.IsNullOrEmpty(condition) ? string.Empty : "AND " + condition)
        .Replace("_id_", idFieldName).Replace("_table_", tableName);

      var lastId = Guid.Empty;
      int index;
      do
      {
        // Must be reseted
        index = 0;
        // Read rows
        using (DataProviderReader reader = sitecoreDataApi.CreateReader(sql, "LastId", lastId))
        {
          while (reader.Read())
          {
            // A script that returns more rows than the page size fails this assertion.
            Assert.IsTrue(index < pageSize, "Sql query returns more values that limited by page size");
            Guid id = FromRawToGuid(reader.InnerReader[0]);

            result[index++] = id;
          }
        }

        // Return values
        for (int i = 0; i < index; i++)
        {
          // IDs are yielded lazily between page queries, so callers' updates run before the next
          // page is read.
          yield return result[i];
        }

        // lastId moves only when the page had rows. The loop stops after a short page: 1100 rows
        // give pages of 512, 512 and 76, while exactly 1024 rows need a third, empty query.
        lastId = index > 0 ? result[index - 1] : lastId;

        // Loop until number of returned rows is less then limit
      } while (index == pageSize);
    }


    protected virtual Guid FromRawToGuid(object value)
    {
      // null gives Guid.Empty; any other value is parsed from its text, so text that is not a GUID
      // throws.
      return value == null ? Guid.Empty : new Guid(value.ToString());
    }

    /// <summary>
    /// returns fied value or null
    /// </summary>
    public virtual object GetFieldValue(string tableName, string columnName, Guid entryId)
    {
      // Returns the first column of the first row, or null when no row matches; a NULL column
      // comes back as the reader's database null, not as null.
      string sql = @"SELECT {0}_column_{1} FROM {0}_tableName_{1} WHERE {0}_id_{1} = {2}Id{3}";
      sql = sql.Replace("_id_", GetIDColumnName(tableName));
      sql = sql.Replace("_tableName_", tableName);
      sql = sql.Replace("_column_", columnName);

      using (var reader = sitecoreDataApi.CreateReader(sql, "Id", FromGuidToRaw(entryId)))
      {
        if (reader.Read())
        {
          return reader.InnerReader[0];
        }
      }

      return null;
    }

    protected virtual string GetIDColumnName(string tableName)
    {
      // Archive tables key rows by RowId and Items by ID; every other name, the field tables
      // included, uses Id.
      switch (tableName)
      {
        case "ArchivedFields":
        case "ArchivedItems":
          return "RowId";
        case "Items":
          return "ID";
        case "SharedFields":
        case "VersionedFields":
        case "UnversionedFields":
          return "Id";
      }
      return "Id";
    }
    #endregion

    #region Logging

    private bool IsDebugEnabledForLog
    {
      get
      {
        // The check is made once per instance and then cached.
        if (!this.isDebugEnabled.HasValue)
        {
          this.isDebugEnabled = Log.Enabled && LoggerFactory.GetLogger(typeof(SqlConversionProvider<TConnection, TCommand, TParameter, TDataProvider, TConversionProvider>)).IsDebugEnabled;
        }

        return this.isDebugEnabled.Value;
      }
    }

    private bool? isDebugEnabled;

    private void LogFieldConversion(Guid itemId, Guid fieldId, string language, bool isArchive)
    {
      if (!this.IsDebugEnabledForLog)
      {
        return;
      }

      // Archived rows are logged with IDs only, without loading an item.
      if (isArchive)
      {
        Log.Debug(String.Format("Converting field '{0}' of item with ID {1} ('{2}')", fieldId, itemId, "archived item"));
        return;
      }

      using (new SecurityDisabler())
      {
        var database = sitecoreDataProvider.Database;
        Language lang;
        // An empty or unknown language falls back to the default language; an item that cannot be
        // loaded is not logged.
        Item item = database.GetItem(new ID(itemId), Language.TryParse(language, out lang) ? lang : LanguageManager.DefaultLanguage);
        if (item != null)
        {
          Log.Debug(String.Format("Converting field '{0}' of item with ID {1} ('{2}')", item.Fields[new ID(fieldId)].Name, itemId, item.Paths.Path), this.GetType());
        }
      }
    }

    #endregion
  }
}
