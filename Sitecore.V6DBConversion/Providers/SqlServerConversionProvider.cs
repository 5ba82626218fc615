/*
 * Adapts the generic SQL conversion steps to SQL Server by supplying the script folder, the
 * security conversion provider, parameter creation, blob binding, the length function and script
 * batching. Parameters get the data API's prefix, and CreateParameter first turns Sitecore IDs,
 * languages, versions and BigStrings into GUID, name, number or string values that ADO.NET can
 * bind.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Sitecore.Data;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Data.SqlServer;
using Sitecore.Globalization;
using Sitecore.Text;

namespace Sitecore.V6DBConversion.Providers
{
  public class SqlServerConversionProvider : SqlConversionProvider<SqlConnection, SqlCommand, SqlParameter, SqlServerDataProvider, SqlServerConversionProvider>
  {
    protected override string ScriptsFolderName
    {
      get { return "SqlServer"; }
    }

    protected override ISecurityFieldConversionProvider CreateSecurityConversionProvider(SqlDataApi dataApi)
    {
      return new SqlServerSecurityConversionProvider(dataApi, this);
    }

    protected override IDbDataParameter CreateParameter(string name, object value)
    {
      return new SqlParameter(sitecoreDataApi.ParameterPrefix + name, MapValue(value));
    }

    /// <summary>
    /// Any value that is not one of these four types passes through unchanged, and so does null.
    /// </summary>
    private static object MapValue(object value)
    {
      if (value is ID)
      {
        return ((ID)value).Guid;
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

    protected override SqlParameter AddParameterWithValue(SqlCommand command, string name, object value)
    {
      // Unlike CreateParameter, this binds the value as given, without MapValue.
      return command.Parameters.AddWithValue(sitecoreDataApi.ParameterPrefix + name, value);
    }

    protected override SqlParameter AddBlobParameter(SqlCommand command, string name, int size, object value)
    {
      var blobParameter = command.Parameters.Add(sitecoreDataApi.ParameterPrefix + name, SqlDbType.Image, size);
      blobParameter.Value = value;
      return blobParameter;
    }

    protected override int BlobChunkSize
    {
      get { return sitecoreDataProvider.BlobChunkSize; }
    }

    protected override string GetLengthFunction(string fieldName)
    {
      // DATALENGTH counts bytes, so an nvarchar value of 3 characters gives 6.
      return "DATALENGTH(" + fieldName + ")";
    }

    // Batches end at lines holding only GO.
    protected override string[] SplitScriptLines(string commandText)
    {
      // Matching is case-insensitive, so "A\ngo\nB" splits into "A" and "B" batches, newlines
      // kept. Whitespace-only pieces, such as the one after a trailing GO, are dropped.
      return Regex.Split(commandText, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
        .Where(batch => batch.Trim().Length > 0).ToArray();
    }
  }
}
