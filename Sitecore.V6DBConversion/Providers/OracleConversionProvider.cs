/*
 * Supplies the Oracle-specific parts of the SQL conversion: the Oracle scripts folder, TO_CHAR and
 * dbms_lob.getlength wrappers, a CreateTriggers script after the schema update, slash-separated
 * script splitting, raw-string GUID conversion and the Oracle security conversion provider.
 * MapType and MapValue both receive the original parameter value, one choosing the Oracle type and
 * the other the value sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Oracle.DataAccess.Client;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Data.Oracle;

namespace Sitecore.V6DBConversion.Providers
{
  public class OracleConversionProvider : SqlConversionProvider<OracleConnection, OracleCommand, OracleParameter, OracleDataProvider, OracleConversionProvider>
  {
    /// <summary>
    /// Column names matched case-insensitively in MapType. A parameter with one of these names is
    /// always sent as NClob, whatever its length.
    /// </summary>
    protected static readonly List<string> _clobFields = new List<string>(new[]
    {
      "TargetPath",
      "AccessRules",
      "Parameters",
      "Data",
      "Value",
      "ItemPath",
      "TaskStack",
      "AdditionalInfo",
      "OriginalLocation"
    });

    protected override string ScriptsFolderName
    {
      get { return "Oracle"; }
    }

    protected override string FromBlob(string statement)
    {
      // Wraps an expression for reading, so Value becomes TO_CHAR(Value).
      return "TO_CHAR(" + statement + ")";
    }

    protected override void AfterUpdateDBSchema(IOutput output)
    {
      output.Info("Create triggers...");
      ExecuteScript("CreateTriggers");
    }

    protected override IDbDataParameter CreateParameter(string name, object value)
    {
      return new OracleParameter
      {
        ParameterName = sitecoreDataApi.ParameterPrefix + name,
        OracleDbType = MapType(name, value),
        Value = MapValue(value),
        Direction = ParameterDirection.Input
      };
    }

    /// <summary>
    /// Checks run in order and the first match wins: Version before the integer types, ID or Guid
    /// as Char, integers and bool as Int64, byte arrays as Blob, then NClob for long or listed
    /// values, else NVarchar2. A 2500-character string named Name becomes NClob, a short one
    /// NVarchar2, and null becomes NVarchar2 unless its name is listed.
    /// </summary>
    private static OracleDbType MapType(string name, object value)
    {
      if (value is Data.Version)
      {
        return OracleDbType.Int32;
      }

      if (value is DateTime)
      {
        return OracleDbType.TimeStamp;
      }

      if (value is Data.ID || value is Guid)
      {
        return OracleDbType.Char;
      }

      // oracle uses NUMBER(1) to store BOOLEANs
      if (value is short || value is System.Int32 || value is long || value is ushort || value is uint || value is ulong || value is bool)
      {
        return OracleDbType.Int64;
      }
      
      if (value is byte[])
      {
        return OracleDbType.Blob;
      }

      // The length test uses ToString, so any value reaching this point, such as a Language, is
      // judged by its text form.
      if ((value != null && value.ToString().Length > 2000) ||
          _clobFields.Exists(pattern => string.Equals(pattern, name, StringComparison.InvariantCultureIgnoreCase)))
      {
        return OracleDbType.NClob;
      }

      return OracleDbType.NVarchar2;
    }

    private static object MapValue(object value)
    {
      if (value is Data.ID)
      {
        return OracleDataApi.GuidToRawString(value);
      }

      if (value is Guid)
      {
        return OracleDataApi.GuidToRawString((Guid)value);
      }

      if (value is Globalization.Language)
      {
        return ((Globalization.Language)value).Name;
      }

      if (value is Data.Version)
      {
        return ((Data.Version)value).Number;
      }

      if (value is Text.BigString)
      {
        return ((Text.BigString)value).Value;
      }

      if (value is bool)
      {
        // Matches the Int64 type chosen for bool, so true is sent as 1.
        return (bool) value ? 1 : 0;
      }

      var bytes = value as byte[];
      // An empty byte array is sent as null while MapType still types it as Blob.
      if (bytes != null && bytes.Length == 0)
      {
        return null;
      }

      return value;
    }

    protected override object FromGuidToRaw(Guid guid)
    {
      return OracleDataApi.GuidToRawString(guid);
    }

    protected override string GetLengthFunction(string fieldName)
    {
      return string.Format("dbms_lob.getlength({0})", fieldName);
    }

    protected override Guid FromRawToGuid(object value)
    {
      // A null value gives Guid.Empty instead of an exception.
      if (value != null)
      {
        return OracleDataApi.RawStringToGuid(value.ToString());
      }

      return Guid.Empty;
    }

    protected override ISecurityFieldConversionProvider CreateSecurityConversionProvider(SqlDataApi dataApi)
    {
      return new OracleSecurityConversionProvider(dataApi, this);
    }

    protected override OracleParameter AddBlobParameter(OracleCommand command, string name, int size, object value)
    {
      return command.Parameters.Add(name, OracleDbType.Blob, size, value, ParameterDirection.Input);
    }

    protected override string[] SplitScriptLines(string commandText)
    {
      // Each slash together with its line break counts as one separator, so A;\n/\nB;\n/ yields
      // A;\n and B;\n, and the trailing empty piece is dropped.
      return commandText.Split(new[] { "/\r\n", "/\n", "/" }, StringSplitOptions.RemoveEmptyEntries);
    }

    protected override OracleParameter AddParameterWithValue(OracleCommand command, string name, object value)
    {
      return command.Parameters.Add(name, value);
    }

    protected override int BlobChunkSize
    {
      get
      {
        return sitecoreDataProvider.BlobChunkSize;
      }
    }
  }
}
