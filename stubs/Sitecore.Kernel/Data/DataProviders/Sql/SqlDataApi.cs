// Stand-in for the CMS host's Sitecore.Data.DataProviders.Sql.SqlDataApi: runs a SQL data provider's SQL on a new connection
// of its connection string. The SQL names columns and tables {0}Name{1}, parameters {2}name{3} and quotes strings with {4};
// the parameters come as name/value pairs. Each vendor's subclass gives its quotes, parameter prefix and connection.
using System;
using System.Data;
using Sitecore.Globalization;

namespace Sitecore.Data.DataProviders.Sql
{
  public abstract class SqlDataApi
  {
    protected SqlDataApi(string connectionString)
    {
      ConnectionString = connectionString;
    }

    public string ConnectionString { get; }

    public abstract string ParameterPrefix { get; }

    protected abstract string OpenQuote { get; }

    protected abstract string CloseQuote { get; }

    protected abstract IDbConnection CreateConnection();

    protected virtual IDbCommand CreateCommand(IDbConnection connection)
    {
      return connection.CreateCommand();
    }

    public string Format(string sql)
    {
      return string.Format(sql, OpenQuote, CloseQuote, ParameterPrefix, string.Empty, "'");
    }

    public DataProviderReader CreateReader(string sql, params object[] parameters)
    {
      IDbCommand command = CreateCommand(sql, parameters);
      try
      {
        command.Connection.Open();
        return new DataProviderReader(command.ExecuteReader(CommandBehavior.CloseConnection));
      }
      catch
      {
        command.Connection.Dispose();
        throw;
      }
    }

    public int Execute(string sql, params object[] parameters)
    {
      using (IDbCommand command = CreateCommand(sql, parameters))
      using (IDbConnection connection = command.Connection)
      {
        connection.Open();
        return command.ExecuteNonQuery();
      }
    }

    // Cells as the tables keep them: an ID as a Guid (or its bytes or text), numbers and text as they come.
    public virtual Guid GetGuid(int column, DataProviderReader reader)
    {
      object value = reader.InnerReader.GetValue(column);
      return value is Guid ? (Guid)value : value is byte[] ? new Guid((byte[])value) : Guid.Parse(value.ToString());
    }

    public virtual string GetString(int column, DataProviderReader reader)
    {
      return Convert.ToString(reader.InnerReader.GetValue(column));
    }

    public virtual int GetInt(int column, DataProviderReader reader)
    {
      return Convert.ToInt32(reader.InnerReader.GetValue(column));
    }

    // A value as the tables keep it: an ID as its Guid, a language by its name, a version by its number.
    protected virtual object ToDbValue(object value)
    {
      if (value == null)
      {
        return DBNull.Value;
      }
      if (value is ID)
      {
        return ((ID)value).Guid;
      }
      if (value is Version)
      {
        return ((Version)value).Number;
      }
      return value is Language ? value.ToString() : value;
    }

    private IDbCommand CreateCommand(string sql, object[] parameters)
    {
      IDbCommand command = CreateCommand(CreateConnection());
      command.CommandText = Format(sql);
      for (int i = 0; i + 1 < parameters.Length; i += 2)
      {
        IDbDataParameter parameter = command.CreateParameter();
        parameter.ParameterName = ParameterPrefix + parameters[i];
        parameter.Value = ToDbValue(parameters[i + 1]);
        command.Parameters.Add(parameter);
      }
      return command;
    }
  }
}
