// Stand-in for the CMS host's Sitecore.Data.Oracle.OracleDataApi: the SqlDataApi of an Oracle schema (Oracle.DataAccess):
// names in double quotes, parameters ":name" bound by name. An ID is kept as its raw string: the 32 hex digits of its
// 16 bytes, as RAWTOHEX gives them.
using System;
using System.Data;
using System.Linq;
using System.Text;
using Oracle.DataAccess.Client;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.Sql;

namespace Sitecore.Data.Oracle
{
  public class OracleDataApi : SqlDataApi
  {
    public OracleDataApi(string connectionString) : base(connectionString)
    {
    }

    public override string ParameterPrefix
    {
      get { return ":"; }
    }

    protected override string OpenQuote
    {
      get { return "\""; }
    }

    protected override string CloseQuote
    {
      get { return "\""; }
    }

    protected override IDbConnection CreateConnection()
    {
      return new OracleConnection(ConnectionString);
    }

    protected override IDbCommand CreateCommand(IDbConnection connection)
    {
      OracleCommand command = ((OracleConnection)connection).CreateCommand();
      command.BindByName = true;
      return command;
    }

    // An ID or Guid as its raw string; Oracle keeps no booleans: 1 or 0.
    protected override object ToDbValue(object value)
    {
      if (value is ID || value is Guid)
      {
        return GuidToRawString(value);
      }
      if (value is bool)
      {
        return (bool)value ? 1 : 0;
      }
      return base.ToDbValue(value);
    }

    public override Guid GetGuid(int column, DataProviderReader reader)
    {
      return RawStringToGuid(Convert.ToString(reader.InnerReader.GetValue(column)));
    }

    public static string GuidToRawString(Guid guid)
    {
      return string.Concat(guid.ToByteArray().Select(b => b.ToString("X2")));
    }

    // An ID, a Guid, or a Guid's text.
    public static string GuidToRawString(object value)
    {
      return GuidToRawString(value is ID ? ((ID)value).Guid : value is Guid ? (Guid)value : new Guid(value.ToString()));
    }

    public static Guid RawStringToGuid(string value)
    {
      byte[] bytes = new byte[16];
      for (int i = 0; i < 16; i++)
      {
        bytes[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
      }
      return new Guid(bytes);
    }
  }
}
