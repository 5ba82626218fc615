// Stands in for the unmanaged Oracle client ODP.NET (assembly Oracle.DataAccess, namespace Oracle.DataAccess.Client) and for
// the Oracle server behind it, which can't be had here. Each Data Source is a folder under ORACLE_DATA_ROOT (default
// /tmp/backend-oracle), each schema (user) the SQLite file <USER>.db in it; SYSTEM.db also holds the users, passwords, roles
// and grants. Statements are run as Oracle would, rewritten where SQLite differs (Statement.cs). Only the members the project
// calls are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Oracle.DataAccess.Client
{
  public sealed class OracleConnection : DbConnection, ICloneable
  {
    private string connectionString = string.Empty;
    private ConnectionState state = ConnectionState.Closed;

    internal Instance Instance;
    internal Session Session;
    internal SQLiteConnection Db;
    internal readonly HashSet<string> KnownNames = new HashSet<string>(StringComparer.Ordinal);
    internal readonly Dictionary<string, string> Nls = new Dictionary<string, string>();

    public OracleConnection()
    {
    }

    public OracleConnection(string connectionString)
    {
      this.ConnectionString = connectionString;
    }

    public event OracleInfoMessageEventHandler InfoMessage;

    public override string ConnectionString
    {
      get { return this.connectionString; }
      set
      {
        if (this.state == ConnectionState.Open)
        {
          throw new InvalidOperationException("Connection must be closed.");
        }
        this.connectionString = value ?? string.Empty;
      }
    }

    public override string Database
    {
      get { return string.Empty; }
    }

    public override string DataSource
    {
      get { return this.Setting("Data Source"); }
    }

    /// <summary>
    /// A fixed string in this stub, where ODP.NET reports the version of the server it is connected
    /// to.
    /// </summary>
    public override string ServerVersion
    {
      get { return "11.2.0.1.0"; }
    }

    public override ConnectionState State
    {
      get { return this.state; }
    }

    public override void Open()
    {
      if (this.state == ConnectionState.Open)
      {
        throw new InvalidOperationException("Connection is already open.");
      }
      var dataSource = this.Setting("Data Source");
      var user = this.Setting("User Id");
      if (dataSource.Length == 0)
      {
        throw Statement.Error(12154, "TNS:could not resolve the connect identifier specified");
      }
      user = user.StartsWith("\"") ? user.Trim('"') : user.ToUpperInvariant();
      this.Instance = Instance.Get(dataSource);
      this.Session = this.Instance.Logon(user, this.Setting("Password"));
      try
      {
        this.Db = this.Instance.OpenSchema(user);
      }
      catch
      {
        this.Instance.Logoff(this.Session);
        throw;
      }
      this.KnownNames.Clear();
      this.Nls.Clear();
      this.state = ConnectionState.Open;
    }

    public override void Close()
    {
      if (this.state != ConnectionState.Open)
      {
        return;
      }
      this.Db.Dispose();
      this.Db = null;
      this.Instance.Logoff(this.Session);
      this.state = ConnectionState.Closed;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.Close();
      }
      base.Dispose(disposing);
    }

    public new OracleCommand CreateCommand()
    {
      return new OracleCommand { Connection = this };
    }

    protected override DbCommand CreateDbCommand()
    {
      return this.CreateCommand();
    }

    /// <summary>
    /// isolationLevel is ignored and every transaction reports ReadCommitted, where ODP.NET also
    /// gives Serializable when asked for it.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
      this.CheckOpen();
      return new OracleTransaction(this, this.Db.BeginTransaction());
    }

    public override void ChangeDatabase(string databaseName)
    {
      throw new NotSupportedException();
    }

    public object Clone()
    {
      return new OracleConnection(this.connectionString);
    }

    internal void CheckOpen()
    {
      if (this.state != ConnectionState.Open)
      {
        throw new InvalidOperationException("Connection must be open for this operation");
      }
      if (this.Session.Killed)
      {
        throw Statement.Error(28, "your session has been killed");
      }
    }

    internal void Warn(int number, string text)
    {
      var handler = this.InfoMessage;
      if (handler != null)
      {
        var error = new OracleError(number, "ORA-" + number.ToString("D5") + ": " + text);
        handler(this, new OracleInfoMessageEventArgs(error.Message, new OracleErrorCollection { error }));
      }
    }

    private string Setting(string key)
    {
      object value;
      var builder = new DbConnectionStringBuilder { ConnectionString = this.connectionString };
      return builder.TryGetValue(key, out value) ? Convert.ToString(value).Trim() : string.Empty;
    }
  }

  public sealed class OracleTransaction : DbTransaction
  {
    private readonly OracleConnection connection;
    private readonly SQLiteTransaction transaction;

    internal OracleTransaction(OracleConnection connection, SQLiteTransaction transaction)
    {
      this.connection = connection;
      this.transaction = transaction;
    }

    public override IsolationLevel IsolationLevel
    {
      get { return IsolationLevel.ReadCommitted; }
    }

    protected override DbConnection DbConnection
    {
      get { return this.connection; }
    }

    public override void Commit()
    {
      this.transaction.Commit();
    }

    public override void Rollback()
    {
      this.transaction.Rollback();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.transaction.Dispose();
      }
      base.Dispose(disposing);
    }
  }

  public delegate void OracleInfoMessageEventHandler(object sender, OracleInfoMessageEventArgs eventArgs);

  public sealed class OracleInfoMessageEventArgs : EventArgs
  {
    internal OracleInfoMessageEventArgs(string message, OracleErrorCollection errors)
    {
      this.Message = message;
      this.Errors = errors;
    }

    public string Message { get; private set; }

    public OracleErrorCollection Errors { get; private set; }
  }

  public sealed class OracleError
  {
    internal OracleError(int number, string message)
    {
      this.Number = number;
      this.Message = message;
    }

    public int Number { get; private set; }

    public string Message { get; private set; }
  }

  public sealed class OracleErrorCollection : List<OracleError>
  {
  }

  public sealed class OracleException : DbException
  {
    internal OracleException(int number, string message) : base(message, number)
    {
      this.Number = number;
    }

    public int Number { get; private set; }
  }
}
