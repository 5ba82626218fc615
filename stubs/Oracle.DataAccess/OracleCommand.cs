// Stands in for ODP.NET's OracleCommand, OracleParameter and OracleParameterCollection (see OracleConnection.cs).
// Binds by position unless BindByName is set, as ODP.NET does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace Oracle.DataAccess.Client
{
  public sealed class OracleCommand : DbCommand
  {
    private OracleConnection connection;
    private readonly OracleParameterCollection parameters = new OracleParameterCollection();

    public OracleCommand()
    {
      this.CommandText = string.Empty;
      this.CommandTimeout = 0;
    }

    public OracleCommand(string commandText) : this()
    {
      this.CommandText = commandText;
    }

    public OracleCommand(string commandText, OracleConnection connection) : this(commandText)
    {
      this.connection = connection;
    }

    public override string CommandText { get; set; }

    public override int CommandTimeout { get; set; }

    public override CommandType CommandType
    {
      get { return CommandType.Text; }
      set
      {
        // Only CommandType.Text is accepted in this stub, where ODP.NET also runs
        // CommandType.StoredProcedure.
        if (value != CommandType.Text)
        {
          throw new NotSupportedException("Only CommandType.Text is supported.");
        }
      }
    }

    public bool BindByName { get; set; }

    public override bool DesignTimeVisible { get; set; }

    public override UpdateRowSource UpdatedRowSource { get; set; }

    public new OracleConnection Connection
    {
      get { return this.connection; }
      set { this.connection = value; }
    }

    protected override DbConnection DbConnection
    {
      get { return this.connection; }
      set { this.connection = (OracleConnection)value; }
    }

    public new OracleParameterCollection Parameters
    {
      get { return this.parameters; }
    }

    protected override DbParameterCollection DbParameterCollection
    {
      get { return this.parameters; }
    }

    protected override DbTransaction DbTransaction { get; set; }

    /// <summary>
    /// Does nothing in this stub, so a statement in progress is not stopped, where ODP.NET's Cancel
    /// asks the server to stop it.
    /// </summary>
    public override void Cancel()
    {
    }

    public override void Prepare()
    {
    }

    public new OracleParameter CreateParameter()
    {
      return new OracleParameter();
    }

    protected override DbParameter CreateDbParameter()
    {
      return this.CreateParameter();
    }

    public override int ExecuteNonQuery()
    {
      var command = this.Run();
      if (command == null)
      {
        return -1;
      }
      using (command)
      {
        // rows changed by DML, -1 for the rest, as ODP.NET gives
        var changed = Statement.Execute(command, c => c.ExecuteNonQuery());
        return new[] { "INSERT", "UPDATE", "DELETE", "MERGE" }.Contains(command.CommandText.TrimStart().Split(' ')[0].ToUpperInvariant()) ? changed : -1;
      }
    }

    public new OracleDataReader ExecuteReader()
    {
      var command = this.Run();
      return new OracleDataReader(command, command == null ? null : Statement.Execute(command, c => c.ExecuteReader()));
    }

    /// <summary>
    /// behavior is ignored, so CommandBehavior.CloseConnection does not close the connection when
    /// the reader is closed, as it does in ODP.NET.
    /// </summary>
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      return this.ExecuteReader();
    }

    public override object ExecuteScalar()
    {
      using (var reader = this.ExecuteReader())
      {
        return reader.Read() ? reader.GetValue(0) : null;
      }
    }

    private SQLiteCommand Run()
    {
      if (this.connection == null)
      {
        throw new InvalidOperationException("Connection must be set.");
      }
      this.connection.CheckOpen();
      return Statement.Prepare(this.connection, this.CommandText, this.parameters, this.BindByName);
    }
  }

  public enum OracleDbType
  {
    Blob = 102,
    Char = 104,
    Int32 = 112,
    Int64 = 113,
    NClob = 116,
    NVarchar2 = 119,
    TimeStamp = 123
  }

  public sealed class OracleParameter : DbParameter
  {
    public OracleParameter()
    {
      this.Direction = ParameterDirection.Input;
      this.SourceColumn = string.Empty;
      this.ParameterName = string.Empty;
    }

    public OracleParameter(string parameterName, object obj) : this()
    {
      this.ParameterName = parameterName;
      this.Value = obj;
    }

    /// <summary>
    /// OracleDbType and DbType are separate values in this stub and no binding reads either of
    /// them, where in ODP.NET setting one also sets the other.
    /// </summary>
    public OracleDbType OracleDbType { get; set; }

    public override DbType DbType { get; set; }

    /// <summary>
    /// Binding reads only Value, so Output and ReturnValue parameters never get a value back here,
    /// where ODP.NET fills them after the call.
    /// </summary>
    public override ParameterDirection Direction { get; set; }

    public override bool IsNullable { get; set; }

    public override string ParameterName { get; set; }

    public override int Size { get; set; }

    public override string SourceColumn { get; set; }

    public override bool SourceColumnNullMapping { get; set; }

    public override DataRowVersion SourceVersion { get; set; }

    public override object Value { get; set; }

    public override void ResetDbType()
    {
    }
  }

  public sealed class OracleParameterCollection : DbParameterCollection
  {
    private readonly List<OracleParameter> items = new List<OracleParameter>();

    public new OracleParameter this[int index]
    {
      get { return this.items[index]; }
    }

    public override int Count
    {
      get { return this.items.Count; }
    }

    public override object SyncRoot
    {
      get { return ((ICollection)this.items).SyncRoot; }
    }

    public OracleParameter Add(OracleParameter parameter)
    {
      this.items.Add(parameter);
      return parameter;
    }

    public OracleParameter Add(string name, object value)
    {
      return this.Add(new OracleParameter(name, value));
    }

    public OracleParameter Add(string name, OracleDbType dbType, int size, object value, ParameterDirection direction)
    {
      return this.Add(new OracleParameter(name, value) { OracleDbType = dbType, Size = size, Direction = direction });
    }

    public override int Add(object value)
    {
      this.Add((OracleParameter)value);
      return this.items.Count - 1;
    }

    public override void AddRange(Array values)
    {
      foreach (var value in values)
      {
        this.Add(value);
      }
    }

    public override void Clear()
    {
      this.items.Clear();
    }

    public override bool Contains(object value)
    {
      return this.items.Contains(value as OracleParameter);
    }

    public override bool Contains(string value)
    {
      return this.IndexOf(value) >= 0;
    }

    public override void CopyTo(Array array, int index)
    {
      ((ICollection)this.items).CopyTo(array, index);
    }

    public override IEnumerator GetEnumerator()
    {
      return this.items.GetEnumerator();
    }

    public override int IndexOf(object value)
    {
      return this.items.IndexOf(value as OracleParameter);
    }

    public override int IndexOf(string parameterName)
    {
      var name = (parameterName ?? string.Empty).TrimStart(':');
      return this.items.FindIndex(p => string.Equals((p.ParameterName ?? string.Empty).TrimStart(':'), name, StringComparison.OrdinalIgnoreCase));
    }

    public override void Insert(int index, object value)
    {
      this.items.Insert(index, (OracleParameter)value);
    }

    public override void Remove(object value)
    {
      this.items.Remove(value as OracleParameter);
    }

    public override void RemoveAt(int index)
    {
      this.items.RemoveAt(index);
    }

    public override void RemoveAt(string parameterName)
    {
      this.items.RemoveAt(this.IndexOf(parameterName));
    }

    protected override DbParameter GetParameter(int index)
    {
      return this.items[index];
    }

    protected override DbParameter GetParameter(string parameterName)
    {
      return this.items[this.IndexOf(parameterName)];
    }

    protected override void SetParameter(int index, DbParameter value)
    {
      this.items[index] = (OracleParameter)value;
    }

    protected override void SetParameter(string parameterName, DbParameter value)
    {
      this.items[this.IndexOf(parameterName)] = (OracleParameter)value;
    }
  }
}
