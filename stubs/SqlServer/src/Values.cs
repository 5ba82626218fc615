// Stands in for SQL Server's data types as TDS 7.2 carries them: the declared type of a column, its metadata
// and values on the wire, parameter values sent by the client, and the T-SQL functions SQLite lacks.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Maps SQL Server column declarations kept by SQLite onto a small set of types, writes their
    /// COLMETADATA type info and ROW values in TDS form through TdsWriter, reads RPC parameters
    /// through TdsReader into values SQLite can store, and registers T-SQL scalar functions with
    /// SQLite. A Column is set by FromDeclared, or by Infer for a computed column, then possibly
    /// widened by Fit, before WriteType and WriteValue use it.
    /// </summary>
    public enum SqlType { Int, BigInt, SmallInt, TinyInt, Bit, Float, DateTime, Guid, NVarChar, VarChar, NText, Text, VarBinary, Image, Timestamp }

    public class Column
    {
        public string Name;
        public SqlType Type;
        /// <summary>Maximum length in bytes of a variable-length type; -1 for (max).</summary>
        public int Length;
        public string Table;
    }

    public static class Types
    {
        public static readonly Encoding Ansi = GetAnsi();
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Base = new DateTime(1900, 1, 1);
        const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        static Encoding GetAnsi()
        {
            try { return Encoding.GetEncoding(1252); }
            catch (Exception) { return Encoding.GetEncoding("iso-8859-1"); }
        }

        /// <summary>The SQL Server type a column was declared with (as SQLite keeps the declaration), or false.</summary>
        public static bool FromDeclared(string declared, Column column)
        {
            if (string.IsNullOrEmpty(declared))
                return false;
            int paren = declared.IndexOf('(');
            var name = (paren < 0 ? declared : declared.Substring(0, paren)).Trim().ToLowerInvariant();
            int size;
            if (paren < 0 || !int.TryParse(declared.Substring(paren + 1).TrimEnd(')', ' ').Split(',')[0], out size))
                size = paren < 0 ? 0 : -1;
            switch (name)
            {
                case "int": case "integer": column.Type = SqlType.Int; break;
                case "bigint": column.Type = SqlType.BigInt; break;
                case "smallint": column.Type = SqlType.SmallInt; break;
                case "tinyint": column.Type = SqlType.TinyInt; break;
                case "bit": column.Type = SqlType.Bit; break;
                // decimal, numeric, money and smallmoney all become float here, so their values go
                // out as approximate doubles, whereas SQL Server keeps them as exact decimal and
                // money types.
                case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney": column.Type = SqlType.Float; break;
                case "datetime": case "smalldatetime": case "date": case "datetime2": column.Type = SqlType.DateTime; break;
                case "uniqueidentifier": column.Type = SqlType.Guid; break;
                // Fixed-length nchar and char, and binary below, become variable-length types
                // here, so values are not padded to the declared length, unlike SQL Server, which
                // pads them.
                case "nvarchar": case "nchar": case "sysname":
                    column.Type = SqlType.NVarChar;
                    column.Length = size == 0 ? 2 : size < 0 || size > 4000 ? -1 : size * 2;
                    break;
                case "varchar": case "char":
                    column.Type = SqlType.VarChar;
                    column.Length = size == 0 ? 1 : size < 0 || size > 8000 ? -1 : size;
                    break;
                // xml is sent as ntext here, whereas SQL Server has a separate xml type in TDS
                // 7.2.
                case "ntext": case "xml": column.Type = SqlType.NText; break;
                case "text": column.Type = SqlType.Text; break;
                case "image": column.Type = SqlType.Image; break;
                case "varbinary": case "binary":
                    column.Type = SqlType.VarBinary;
                    column.Length = size == 0 ? 1 : size < 0 || size > 8000 ? -1 : size;
                    break;
                case "timestamp": case "rowversion": column.Type = SqlType.Timestamp; break;
                default: return false;
            }
            return true;
        }

        /// <summary>The type of a computed column, from the values SQLite gave it.</summary>
        public static void Infer(Column column, IEnumerable<object> values)
        {
            // A computed column with no rows, or only NULLs, becomes nvarchar here, whereas SQL
            // Server types a computed column from its expression, not from the values it returns.
            var present = values.Where(v => !(v is DBNull)).ToList();
            if (present.Count == 0 || present.Any(v => v is string))
            {
                column.Type = SqlType.NVarChar;
                column.Length = present.Any(v => v is string && ((string)v).Length > 4000) ? -1 : 8000;
            }
            else if (present.Any(v => v is byte[]))
            {
                column.Type = SqlType.VarBinary;
                column.Length = present.Any(v => v is byte[] && ((byte[])v).Length > 8000) ? -1 : 8000;
            }
            else if (present.Any(v => v is double))
                column.Type = SqlType.Float;
            else
                column.Type = present.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? SqlType.Int : SqlType.BigInt;
        }

        /// <summary>Widens a variable-length column to (max) when a value does not fit its declared length.</summary>
        public static void Fit(Column column, IEnumerable<object> values)
        {
            if (column.Length <= 0 || (column.Type != SqlType.NVarChar && column.Type != SqlType.VarChar && column.Type != SqlType.VarBinary))
                return;
            if (values.Any(v => Bytes(column, v) != null && Bytes(column, v).Length > Math.Max(column.Length, 8000)))
                column.Length = -1;
            else if (values.Any(v => Bytes(column, v) != null && Bytes(column, v).Length > column.Length))
                column.Length = 8000;
        }

        public static string Text(object value)
        {
            if (value is byte[])
                return Encoding.UTF8.GetString((byte[])value);
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static byte[] Bytes(Column column, object value)
        {
            if (value is DBNull)
                return null;
            switch (column.Type)
            {
                case SqlType.VarBinary: case SqlType.Image: return value as byte[] ?? Encoding.UTF8.GetBytes(Text(value));
                case SqlType.VarChar: case SqlType.Text: return Ansi.GetBytes(Text(value));
                default: return Encoding.Unicode.GetBytes(Text(value));
            }
        }

        public static long Long(object value)
        {
            if (value is string)
            {
                var text = ((string)value).Trim();
                if (text.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
                if (text.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
                return (long)decimal.Parse(text, CultureInfo.InvariantCulture);
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static DateTime Date(object value)
        {
            if (value is string)
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
            if (value is double || value is long)
                return Base.AddDays(Convert.ToDouble(value));
            throw new InvalidCastException("Conversion failed when converting to datetime.");
        }

        public static string DateText(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static string GuidText(Guid value)
        {
            return value.ToString().ToUpperInvariant();
        }

        /// <summary>TYPE_INFO of a column in COLMETADATA.</summary>
        public static void WriteType(TdsWriter w, Column c)
        {
            w.Int(c.Type == SqlType.Timestamp ? 0x50 : 0);
            // The same flags go out for every column, whatever its declared nullability, whereas
            // SQL Server sets them per column.
            w.UShort(0x0001 | 0x0008);
            switch (c.Type)
            {
                case SqlType.Int: w.Byte(0x26); w.Byte(4); break;
                case SqlType.BigInt: w.Byte(0x26); w.Byte(8); break;
                case SqlType.SmallInt: w.Byte(0x26); w.Byte(2); break;
                case SqlType.TinyInt: w.Byte(0x26); w.Byte(1); break;
                case SqlType.Bit: w.Byte(0x68); w.Byte(1); break;
                case SqlType.Float: w.Byte(0x6D); w.Byte(8); break;
                case SqlType.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case SqlType.Guid: w.Byte(0x24); w.Byte(16); break;
                case SqlType.Timestamp: w.Byte(0xAD); w.UShort(8); break;
                case SqlType.NVarChar: case SqlType.VarChar:
                    w.Byte(c.Type == SqlType.NVarChar ? (byte)0xE7 : (byte)0xA7);
                    w.UShort(c.Length < 0 ? 0xFFFF : c.Length);
                    // One fixed collation is sent for every character column, whereas SQL Server
                    // sends each column's own collation.
                    w.Bytes(Collation);
                    break;
                case SqlType.VarBinary: w.Byte(0xA5); w.UShort(c.Length < 0 ? 0xFFFF : c.Length); break;
                case SqlType.NText: case SqlType.Text: case SqlType.Image:
                    w.Byte(c.Type == SqlType.NText ? (byte)0x63 : c.Type == SqlType.Text ? (byte)0x23 : (byte)0x22);
                    w.Int(c.Type == SqlType.NText ? 0x7FFFFFFE : 0x7FFFFFFF);
                    if (c.Type != SqlType.Image)
                        w.Bytes(Collation);
                    w.Byte(1);
                    w.USVarChar(c.Table ?? "t");
                    break;
            }
            w.BVarChar(c.Name);
        }

        /// <summary>One value of a ROW token, converted from what SQLite holds to the column's type.</summary>
        public static void WriteValue(TdsWriter w, Column c, object value)
        {
            bool isNull = value is DBNull;
            switch (c.Type)
            {
                case SqlType.Int: case SqlType.BigInt: case SqlType.SmallInt: case SqlType.TinyInt: case SqlType.Bit:
                    {
                        int size = c.Type == SqlType.BigInt ? 8 : c.Type == SqlType.Int ? 4 : c.Type == SqlType.SmallInt ? 2 : 1;
                        w.Byte(isNull ? 0 : size);
                        if (isNull) return;
                        long v = Long(value);
                        if (c.Type == SqlType.Bit) v = v != 0 ? 1 : 0;
                        for (int i = 0; i < size; i++) w.Byte((int)(v >> (8 * i)) & 0xFF);
                        return;
                    }
                case SqlType.Float:
                    w.Byte(isNull ? 0 : 8);
                    if (!isNull) w.Bytes(BitConverter.GetBytes(value is string ? double.Parse((string)value, CultureInfo.InvariantCulture) : Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                    return;
                case SqlType.DateTime:
                    {
                        w.Byte(isNull ? 0 : 8);
                        if (isNull) return;
                        var d = Date(value);
                        int days = (d.Date - Base).Days;
                        int time = (int)(d.TimeOfDay.Ticks / 10000.0 * 0.3 + 0.5);
                        w.Int(days);
                        w.Int(time);
                        return;
                    }
                case SqlType.Guid:
                    w.Byte(isNull ? 0 : 16);
                    if (!isNull) w.Bytes(value is byte[] && ((byte[])value).Length == 16 ? (byte[])value : new Guid(Text(value)).ToByteArray());
                    return;
                case SqlType.Timestamp:
                    {
                        if (isNull) { w.UShort(0xFFFF); return; }
                        w.UShort(8);
                        var bytes = value as byte[];
                        if (bytes == null)
                        {
                            long v = Long(value);
                            bytes = new byte[8];
                            for (int i = 0; i < 8; i++) bytes[7 - i] = (byte)(v >> (8 * i));
                        }
                        w.Bytes(bytes.Concat(new byte[8]).Take(8).ToArray());
                        return;
                    }
                case SqlType.NVarChar: case SqlType.VarChar: case SqlType.VarBinary:
                    {
                        var bytes = Bytes(c, value);
                        if (c.Length < 0)
                        {
                            if (bytes == null) { w.Long(-1); return; }
                            w.Long(bytes.Length);
                            if (bytes.Length > 0) { w.Int(bytes.Length); w.Bytes(bytes); }
                            w.Int(0);
                            return;
                        }
                        if (bytes == null) { w.UShort(0xFFFF); return; }
                        w.UShort(bytes.Length);
                        w.Bytes(bytes);
                        return;
                    }
                default:
                    {
                        var bytes = Bytes(c, value);
                        if (bytes == null) { w.Byte(0); return; }
                        w.Byte(16);
                        w.Bytes(new byte[16]);
                        w.Bytes(new byte[8]);
                        w.Int(bytes.Length);
                        w.Bytes(bytes);
                        return;
                    }
            }
        }

        /// <summary>Reads TYPE_INFO and the value of one RPC parameter; returns the value SQLite is to store.</summary>
        public static object ReadParameter(TdsReader r)
        {
            byte type = r.Byte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    {
                        r.Byte();
                        int len = r.Byte();
                        if (len == 0) return DBNull.Value;
                        var b = r.Bytes(len);
                        switch (type)
                        {
                            case 0x24: return GuidText(new Guid(b));
                            case 0x6D: return len == 8 ? BitConverter.ToDouble(b, 0) : (double)BitConverter.ToSingle(b, 0);
                            case 0x6E:
                                return len == 4 ? BitConverter.ToInt32(b, 0) / 10000.0
                                                : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000.0;
                            case 0x6F:
                                return DateText(len == 4
                                    ? Base.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                    : Base.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)(BitConverter.ToInt32(b, 4) / 0.3 + 0.5) * 10000));
                            default:
                                long v = 0;
                                for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i];
                                if (len < 8 && type == 0x26 && len > 1 && (b[len - 1] & 0x80) != 0) v -= 1L << (8 * len);
                                return v;
                        }
                    }
                case 0x6A: case 0x6C:
                    {
                        r.Byte();
                        r.Byte();
                        int scale = r.Byte();
                        int len = r.Byte();
                        if (len == 0) return DBNull.Value;
                        bool positive = r.Byte() == 1;
                        var b = r.Bytes(len - 1);
                        decimal v = 0;
                        for (int i = b.Length - 1; i >= 0; i--) v = v * 256 + b[i];
                        for (int i = 0; i < scale; i++) v /= 10;
                        // Decimal and numeric parameters are stored as double, as money parameters
                        // are above, so they can lose precision that SQL Server would keep
                        // exactly.
                        return (double)(positive ? v : -v);
                    }
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int max = r.UShort();
                        if (type != 0xA5 && type != 0xAD) r.Bytes(5);
                        byte[] b;
                        if (max == 0xFFFF)
                            b = r.Plp();
                        else
                        {
                            int len = r.UShort();
                            b = len == 0xFFFF ? null : r.Bytes(len);
                        }
                        if (b == null) return DBNull.Value;
                        if (type == 0xA5 || type == 0xAD) return b;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        r.Int();
                        if (type != 0x22) r.Bytes(5);
                        int len = r.Int();
                        if (len == -1) return DBNull.Value;
                        var b = r.Bytes(len);
                        return type == 0x22 ? (object)b : type == 0x63 ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
                    }
                default:
                    throw new SqlError(8016, "The incoming TDS RPC protocol stream is incorrect: parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }
    }

    public class TdsWriter
    {
        public readonly MemoryStream Stream = new MemoryStream();

        public void Byte(int b) { Stream.WriteByte((byte)b); }
        public void Bytes(byte[] b) { Stream.Write(b, 0, b.Length); }
        public void UShort(int v) { Byte(v & 0xFF); Byte((v >> 8) & 0xFF); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }

        public void BVarChar(string s)
        {
            s = s ?? "";
            Byte(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void USVarChar(string s)
        {
            UShort(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }
    }

    public class TdsReader
    {
        readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data)
        {
            this.data = data;
        }

        public bool AtEnd { get { return Position >= data.Length; } }

        public byte Byte()
        {
            if (Position >= data.Length)
                throw new SqlError(8016, "The incoming TDS protocol stream is incorrect: unexpected end of message.");
            return data[Position++];
        }

        public byte[] Bytes(int n)
        {
            if (n < 0 || Position + n > data.Length)
                throw new SqlError(8016, "The incoming TDS protocol stream is incorrect: unexpected end of message.");
            var b = new byte[n];
            Array.Copy(data, Position, b, 0, n);
            Position += n;
            return b;
        }

        public int UShort() { return Byte() | (Byte() << 8); }
        public int Int() { return BitConverter.ToInt32(Bytes(4), 0); }

        public string Text(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
        public string BVarChar() { return Text(Byte()); }

        /// <summary>A partially length-prefixed value: total length, then chunks up to a zero-length one; null for PLP NULL.</summary>
        public byte[] Plp()
        {
            long total = BitConverter.ToInt64(Bytes(8), 0);
            if (total == -1)
                return null;
            var result = new MemoryStream();
            for (int chunk = Int(); chunk != 0; chunk = Int())
                result.Write(Bytes(chunk), 0, chunk);
            return result.ToArray();
        }
    }

    /// <summary>An error the server reports with its SQL Server number.</summary>
    public class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;

        public SqlError(int number, string message, byte severity = 16) : base(message)
        {
            Number = number;
            Class = severity;
        }
    }

    [SQLiteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class NewIdFunction : SQLiteFunction
    {
        /// <summary>
        /// newid and getdate return text here, rather than the uniqueidentifier or datetime values
        /// that SQL Server returns, so Infer types a column computed from them as nvarchar.
        /// </summary>
        public override object Invoke(object[] args) { return Types.GuidText(Guid.NewGuid()); }
    }

    [SQLiteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetDateFunction : SQLiteFunction
    {
        public override object Invoke(object[] args) { return Types.DateText(DateTime.Now); }
    }

    [SQLiteFunction(Name = "getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetUtcDateFunction : SQLiteFunction
    {
        public override object Invoke(object[] args) { return Types.DateText(DateTime.UtcNow); }
    }

    [SQLiteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class LenFunction : SQLiteFunction
    {
        public override object Invoke(object[] args) { return args[0] is DBNull ? args[0] : (object)(long)Types.Text(args[0]).TrimEnd(' ').Length; }
    }

    [SQLiteFunction(Name = "datalength", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class DataLengthFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull) return args[0];
            // A value that is not a byte array counts two bytes per character, as nvarchar would,
            // unlike SQL Server, where varchar gives one byte per character and an int gives 4.
            return args[0] is byte[] ? ((byte[])args[0]).LongLength : 2L * Types.Text(args[0]).Length;
        }
    }

    [SQLiteFunction(Name = "charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
    public class CharIndexFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args.Length < 2 || args[0] is DBNull || args[1] is DBNull) return DBNull.Value;
            int start = args.Length > 2 && !(args[2] is DBNull) ? Math.Max(1, (int)Types.Long(args[2])) : 1;
            var text = Types.Text(args[1]);
            if (start > text.Length) return 0L;
            return (long)(text.IndexOf(Types.Text(args[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        }
    }
}
