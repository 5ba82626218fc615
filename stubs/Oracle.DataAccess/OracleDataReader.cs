// Stands in for ODP.NET's OracleDataReader (see OracleConnection.cs): gives each column the .NET type ODP.NET gives its
// declared Oracle type (NUMBER(p) as Int16/Int32/Int64/Decimal by precision, DATE/TIMESTAMP as DateTime, LOBs as
// String/Byte[]).
using System;
using System.Collections;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
  public sealed class OracleDataReader : DbDataReader
  {
    private static readonly Regex number = new Regex(@"^NUMBER\s*\(\s*(\d+)\s*(?:,\s*(-?\d+)\s*)?\)", RegexOptions.IgnoreCase);
    private readonly SQLiteCommand command;
    private readonly SQLiteDataReader reader;
    private bool closed;

    internal OracleDataReader(SQLiteCommand command, SQLiteDataReader reader)
    {
      this.command = command;
      this.reader = reader;
    }

    public override int FieldCount
    {
      get { return this.reader == null ? 0 : this.reader.FieldCount; }
    }

    public override bool HasRows
    {
      get { return this.reader != null && this.reader.HasRows; }
    }

    public override bool IsClosed
    {
      get { return this.closed; }
    }

    public override int RecordsAffected
    {
      get { return this.reader == null ? 0 : this.reader.RecordsAffected; }
    }

    public override int Depth
    {
      get { return 0; }
    }

    public override object this[int ordinal]
    {
      get { return this.GetValue(ordinal); }
    }

    public override object this[string name]
    {
      get { return this.GetValue(this.GetOrdinal(name)); }
    }

    public override bool Read()
    {
      return this.reader != null && Statement.Execute(this.command, c => this.reader.Read());
    }

    /// <summary>
    /// Always false in this stub, where ODP.NET moves on to a further result set, such as another
    /// REF CURSOR.
    /// </summary>
    public override bool NextResult()
    {
      return false;
    }

    public override void Close()
    {
      if (!this.closed)
      {
        this.closed = true;
        if (this.reader != null)
        {
          this.reader.Dispose();
          this.command.Dispose();
        }
      }
    }

    public override string GetName(int ordinal)
    {
      return this.reader.GetName(ordinal);
    }

    public override int GetOrdinal(string name)
    {
      for (int i = 0; i < this.FieldCount; i++)
      {
        if (string.Equals(this.GetName(i), name, StringComparison.OrdinalIgnoreCase))
        {
          return i;
        }
      }
      throw new IndexOutOfRangeException(name);
    }

    public override string GetDataTypeName(int ordinal)
    {
      return this.reader.GetDataTypeName(ordinal);
    }

    public override Type GetFieldType(int ordinal)
    {
      var declared = (this.reader.GetDataTypeName(ordinal) ?? string.Empty).ToUpperInvariant();
      var match = number.Match(declared);
      if (match.Success)
      {
        var precision = int.Parse(match.Groups[1].Value);
        var scale = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
        return scale != 0 ? typeof(decimal) : precision < 5 ? typeof(short) : precision < 10 ? typeof(int) : precision < 19 ? typeof(long) : typeof(decimal);
      }
      if (declared.Contains("CHAR") || declared.Contains("CLOB") || declared == "LONG")
      {
        return typeof(string);
      }
      if (declared.StartsWith("DATE") || declared.StartsWith("TIMESTAMP"))
      {
        return typeof(DateTime);
      }
      if (declared.Contains("BLOB") || declared.Contains("RAW"))
      {
        return typeof(byte[]);
      }
      var type = this.reader.GetFieldType(ordinal);
      return type == typeof(long) || type == typeof(double) || declared.StartsWith("NUMBER") || declared.StartsWith("INT") ? typeof(decimal) : type;
    }

    public override object GetValue(int ordinal)
    {
      var value = this.reader.GetValue(ordinal);
      var type = this.GetFieldType(ordinal);
      if (value is DBNull || value.GetType() == type)
      {
        return value;
      }
      return type == typeof(string) ? Convert.ToString(value, CultureInfo.InvariantCulture) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    public override int GetValues(object[] values)
    {
      int count = Math.Min(values.Length, this.FieldCount);
      for (int i = 0; i < count; i++)
      {
        values[i] = this.GetValue(i);
      }
      return count;
    }

    public override bool IsDBNull(int ordinal)
    {
      return this.reader.IsDBNull(ordinal);
    }

    public override string GetString(int ordinal)
    {
      return (string)this.GetValue(ordinal);
    }

    public override short GetInt16(int ordinal)
    {
      return Convert.ToInt16(this.GetValue(ordinal));
    }

    public override int GetInt32(int ordinal)
    {
      return Convert.ToInt32(this.GetValue(ordinal));
    }

    public override long GetInt64(int ordinal)
    {
      return Convert.ToInt64(this.GetValue(ordinal));
    }

    public override decimal GetDecimal(int ordinal)
    {
      return Convert.ToDecimal(this.GetValue(ordinal));
    }

    public override double GetDouble(int ordinal)
    {
      return Convert.ToDouble(this.GetValue(ordinal));
    }

    public override float GetFloat(int ordinal)
    {
      return Convert.ToSingle(this.GetValue(ordinal));
    }

    public override byte GetByte(int ordinal)
    {
      return Convert.ToByte(this.GetValue(ordinal));
    }

    public override DateTime GetDateTime(int ordinal)
    {
      return (DateTime)this.GetValue(ordinal);
    }

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
    {
      var value = (byte[])this.GetValue(ordinal);
      if (buffer == null)
      {
        return value.Length;
      }
      var count = (int)Math.Max(0, Math.Min(length, value.Length - dataOffset));
      Array.Copy(value, dataOffset, buffer, bufferOffset, count);
      return count;
    }

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
    {
      var value = this.GetString(ordinal);
      if (buffer == null)
      {
        return value.Length;
      }
      var count = (int)Math.Max(0, Math.Min(length, value.Length - dataOffset));
      value.CopyTo((int)dataOffset, buffer, bufferOffset, count);
      return count;
    }

    public override bool GetBoolean(int ordinal)
    {
      throw new NotSupportedException();
    }

    public override char GetChar(int ordinal)
    {
      throw new NotSupportedException();
    }

    public override Guid GetGuid(int ordinal)
    {
      throw new NotSupportedException();
    }

    public override IEnumerator GetEnumerator()
    {
      return new DbEnumerator(this);
    }
  }
}
