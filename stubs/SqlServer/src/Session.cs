// Stands in for one SQL Server connection: the TDS 7.2 messages a client sends (PRELOGIN, LOGIN7, SQL batch, RPC,
// transaction manager request, attention) and the token stream the server answers with.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers one client connection over TDS against a SQLite file per database, handling each
    /// message fully under Sync before the next is read; unlike SQL Server, it accepts any login,
    /// runs only SQL batches and sp_executesql as requests, and keeps at most one transaction open.
    /// </summary>
    public class Session
    {
        const byte Prelogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, TransactionManager = 0x0E, Attention = 0x06;
        const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;

        static long lastTransaction;

        readonly TcpClient client;
        readonly Stream stream;
        public readonly int Spid;
        public readonly object Sync = new object();
        public TdsWriter Response = new TdsWriter();

        public string Database = "master";
        string loginDatabase = "master";
        public SQLiteConnection Connection;
        public bool InTransaction;
        long transaction;
        int packetSize = 4096;
        bool closed;

        public Session(TcpClient client, int spid)
        {
            this.client = client;
            stream = client.GetStream();
            Spid = spid;
        }

        public void Run()
        {
            Catalog.Register(this);
            try
            {
                while (true)
                {
                    byte type, status;
                    var message = ReadMessage(out type, out status);
                    if (message == null)
                        break;
                    lock (Sync)
                    {
                        if (closed)
                            break;
                        Handle(type, status, message);
                        Send();
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Session " + Spid + ": " + ex);
            }
            finally
            {
                lock (Sync)
                    Close();
                Catalog.Unregister(this);
            }
        }

        /// <summary>DROP DATABASE from another session closes this session's file (its transaction is lost);
        /// its next request opens the database again, if there is one by that name by then. False if the session stays busy.</summary>
        public bool Detach()
        {
            if (!Monitor.TryEnter(Sync, 30000))
                return false;
            try
            {
                if (Connection != null)
                    Connection.Dispose();
                Connection = null;
                InTransaction = false;
                return true;
            }
            finally
            {
                Monitor.Exit(Sync);
            }
        }

        void Close()
        {
            if (closed)
                return;
            closed = true;
            if (Connection != null)
                Connection.Dispose();
            client.Close();
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            type = status = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            for (bool first = true; ; first = false)
            {
                if (!ReadFully(header, 8))
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                }
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadFully(body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        bool ReadFully(byte[] buffer, int count)
        {
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>Sends the collected tokens as one reply message, cut into packets of the negotiated size.</summary>
        void Send()
        {
            var data = Response.Stream.ToArray();
            Response = new TdsWriter();
            if (data.Length == 0 || closed)
                return;
            int chunk = packetSize - 8;
            for (int offset = 0, id = 1; offset < data.Length || offset == 0; offset += chunk, id++)
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[4] = (byte)(Spid >> 8);
                packet[5] = (byte)Spid;
                packet[6] = (byte)id;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                if (last)
                    break;
            }
        }

        void Handle(byte type, byte status, byte[] message)
        {
            if ((status & 0x18) != 0)
                Reset((status & 0x10) == 0);
            var reader = new TdsReader(message);
            switch (type)
            {
                case Prelogin:
                    AnswerPrelogin();
                    return;
                case Login7:
                    Login(message);
                    return;
                // An attention gets a DONE at once and cancels nothing, unlike SQL Server, which
                // stops the running request; here no request is running by then, since each
                // message is handled fully before the next one is read.
                case Attention:
                    Done(DoneToken, DoneAttention, 0, 0);
                    return;
            }
            try
            {
                if (Connection == null)
                {
                    if (!Catalog.Exists(Database))
                        throw new SqlError(911, "Database '" + Database + "' does not exist. Make sure that the name is entered correctly.");
                    Connection = Catalog.Open(Database);
                }
                reader.Position = reader.Int();
                if (type == SqlBatch)
                    new Batch(this, DoneToken).Execute(reader.Text((message.Length - reader.Position) / 2), null);
                else if (type == Rpc)
                    Procedure(reader);
                else if (type == TransactionManager)
                    TransactionRequest(reader);
                else
                    throw new SqlError(8016, "The stand-in does not take TDS messages of type 0x" + type.ToString("X2") + ".");
            }
            catch (Exception e) when (e is SqlError || e is SQLiteException)
            {
                Error(e as SqlError ?? new SqlError(50000, e.Message));
                Done(type == Rpc ? DoneProcToken : DoneToken, DoneError, 0, 0);
            }
        }

        void AnswerPrelogin()
        {
            // VERSION 9.0.5000, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT = 0, MARS = off
            var options = new[] { new byte[] { 9, 0, 0x13, 0x88, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            var tokens = new byte[] { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                Response.Byte(tokens[i]);
                Response.Byte(offset >> 8);
                Response.Byte(offset);
                Response.Byte(0);
                Response.Byte(options[i].Length);
                offset += options[i].Length;
            }
            Response.Byte(0xFF);
            foreach (var option in options)
                Response.Bytes(option);
        }

        void Login(byte[] data)
        {
            Func<int, string> field = at =>
            {
                int offset = BitConverter.ToUInt16(data, at), length = BitConverter.ToUInt16(data, at + 2);
                return Encoding.Unicode.GetString(data, offset, length * 2);
            };
            packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(data, 8)));
            // The user name only appears in the failure message, so any user and password log in,
            // unlike SQL Server, which checks them.
            var user = field(40);
            var database = field(68);
            var file = field(82);
            try
            {
                if (file.Length > 0)
                {
                    if (database.Length == 0)
                        database = Path.GetFileNameWithoutExtension(file);
                    if (!File.Exists(file))
                        throw new SqlError(5120, "Unable to open the physical file \"" + file + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
                    Catalog.Attach(database, file);
                }
                if (database.Length == 0)
                    database = "master";
                if (!Catalog.Exists(database))
                    throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11);
                Use(database);
            }
            catch (SqlError error)
            {
                Error(error);
                Error(new SqlError(18456, "Login failed for user '" + user + "'.", 14));
                Done(DoneToken, DoneError, 0, 0);
                Send();
                Close();
                return;
            }
            loginDatabase = Database;
            EnvChange(7, Types.Collation, new byte[0]);
            EnvChange(2, "us_english", "");
            var ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x72, 0x09, 0x00, 0x02 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 9, 0, 0x13, 0x88 });
            Token(0xAD, ack);
            EnvChange(4, packetSize.ToString(), "4096");
            Done(DoneToken, 0, 0, 0);
        }

        /// <summary>Opens the database for this session and tells the client.</summary>
        public void Use(string name)
        {
            if (!Catalog.Exists(name))
                throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            // USE inside a transaction rolls it back here because the SQLite connection is
            // replaced, whereas SQL Server keeps the transaction open across USE.
            if (InTransaction)
                Rollback(true);
            var connection = Catalog.Open(name);
            if (Connection != null)
                Connection.Dispose();
            Connection = connection;
            var old = Database;
            Database = Catalog.Names().Find(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? name;
            EnvChange(1, Database, old);
            Info(5701, "Changed database context to '" + Database + "'.");
        }

        /// <summary>A pooled connection is taken again: back to the login's database, without the open transaction.</summary>
        void Reset(bool rollback)
        {
            // Only the transaction and the database are reset, unlike SQL Server, whose connection
            // reset also clears other session state such as SET options and temporary tables.
            if (rollback && InTransaction)
                Rollback(false);
            if (!Database.Equals(loginDatabase, StringComparison.OrdinalIgnoreCase))
            {
                if (Connection != null)
                    Connection.Dispose();
                Connection = null;
                Database = loginDatabase;
            }
        }

        void Procedure(TdsReader r)
        {
            int nameLength = r.UShort();
            string name = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Text(nameLength);
            r.UShort();
            var values = new List<object>();
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (!r.AtEnd)
            {
                var parameterName = r.BVarChar();
                r.Byte();
                var value = Types.ReadParameter(r);
                values.Add(value);
                if (parameterName.Length > 0)
                    parameters[parameterName] = value;
            }
            // Only sp_executesql is run; any other procedure name gives error 2812, whereas SQL
            // Server runs whatever stored procedure exists.
            if (!name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !name.Equals("sys.sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            if (values.Count == 0 || !(values[0] is string))
                throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
            bool ok = new Batch(this, DoneInProcToken).Execute((string)values[0], parameters);
            var status = new TdsWriter();
            status.Int(ok ? 0 : -6);
            Token(0x79, status, false);
            Done(DoneProcToken, ok ? 0 : DoneError, 0, 0);
        }

        void TransactionRequest(TdsReader r)
        {
            int request = r.UShort();
            // Only begin (5), commit (7) and rollback (8) are taken; SQL Server also answers other
            // transaction manager requests, such as a save point.
            switch (request)
            {
                case 5:
                    r.Byte();
                    r.BVarChar();
                    Begin();
                    break;
                case 7:
                case 8:
                    r.BVarChar();
                    bool again = !r.AtEnd && (r.Byte() & 1) != 0;
                    if (request == 7)
                        Commit();
                    else
                        Rollback(true);
                    if (again)
                        Begin();
                    break;
                default:
                    throw new SqlError(8016, "The stand-in does not take transaction manager request " + request + ".");
            }
            Done(DoneToken, 0, 0, 0);
        }

        public void Begin()
        {
            // A second BEGIN fails here, unlike SQL Server, which nests it and raises @@TRANCOUNT.
            if (InTransaction)
                throw new SqlError(50000, "The stand-in does not nest transactions.");
            Run("BEGIN IMMEDIATE");
            InTransaction = true;
            transaction = Interlocked.Increment(ref lastTransaction);
            EnvChange(8, BitConverter.GetBytes(transaction), new byte[0]);
        }

        public void Commit()
        {
            if (!InTransaction)
                throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            Run("COMMIT");
            InTransaction = false;
            EnvChange(9, new byte[0], BitConverter.GetBytes(transaction));
        }

        public void Rollback(bool tell)
        {
            if (!InTransaction)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (!Connection.AutoCommit)
                Run("ROLLBACK");
            InTransaction = false;
            if (tell)
                EnvChange(10, new byte[0], BitConverter.GetBytes(transaction));
        }

        void Run(string sql)
        {
            using (var command = new SQLiteCommand(sql, Connection))
                command.ExecuteNonQuery();
        }

        void Token(byte token, TdsWriter body, bool withLength = true)
        {
            var bytes = body.Stream.ToArray();
            Response.Byte(token);
            if (withLength)
                Response.UShort(bytes.Length);
            Response.Bytes(bytes);
        }

        void EnvChange(byte type, string newValue, string oldValue)
        {
            var w = new TdsWriter();
            w.Byte(type);
            w.BVarChar(newValue);
            w.BVarChar(oldValue);
            Token(0xE3, w);
        }

        void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            var w = new TdsWriter();
            w.Byte(type);
            w.Byte(newValue.Length);
            w.Bytes(newValue);
            w.Byte(oldValue.Length);
            w.Bytes(oldValue);
            Token(0xE3, w);
        }

        void Message(byte token, int number, byte severity, string text)
        {
            var w = new TdsWriter();
            w.Int(number);
            w.Byte(1);
            w.Byte(severity);
            w.USVarChar(text.Length > 4000 ? text.Substring(0, 4000) : text);
            w.BVarChar("SQLSTANDIN");
            w.BVarChar("");
            w.Int(1);
            Token(token, w);
        }

        public void Info(int number, string text)
        {
            Message(0xAB, number, 0, text);
        }

        public void Error(SqlError error)
        {
            Message(0xAA, error.Number, error.Class, error.Message);
        }

        public void Done(byte token, int status, int command, long rows)
        {
            Response.Byte(token);
            Response.UShort(status);
            Response.UShort(command);
            Response.Long(rows);
        }

        public const int More = DoneMore, Count = DoneCount, Failed = DoneError;
    }
}
