// Stands in for a SQL Server instance: a TDS server on 127.0.0.1 that keeps each database as a SQLite file.
// Settings: SQLSERVER_PORT (default 14330) and SQLSERVER_DATA, the folder of the database files (default /tmp/backend-sqlserver).
// It takes: any login (Initial Catalog, AttachDBFileName), SQL batches, sp_executesql with parameters, transactions, USE,
// CREATE/DROP DATABASE, IF [NOT] EXISTS / OBJECT_ID / DB_ID … [ELSE], BEGIN … END, SELECT [TOP n] / INSERT / UPDATE / DELETE,
// CREATE TABLE (IDENTITY, timestamp, constraints, filegroups) / INDEX, DROP, TRUNCATE, CONVERT, ISNULL, GETDATE, NEWID, LEN,
// CHARINDEX, DATALENGTH, INFORMATION_SCHEMA.TABLES/COLUMNS, sysobjects, sys.tables, sysdatabases, sp_rename of a table. Not: variables, procedures,
// names in another database, '+' on strings; inside one batch, statements end at ';' or a GO line.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(Setting("SQLSERVER_PORT", "14330"));
            Catalog.Folder = Setting("SQLSERVER_DATA", "/tmp/backend-sqlserver");
            Directory.CreateDirectory(Catalog.Folder);
            foreach (var function in new[] { typeof(NewIdFunction), typeof(GetDateFunction), typeof(GetUtcDateFunction), typeof(LenFunction),
                                             typeof(DataLengthFunction), typeof(CharIndexFunction) })
                SQLiteFunction.RegisterFunction(function);
            if (!Catalog.Exists("master"))
                Catalog.Create("master");

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", databases in " + Catalog.Folder);
            int spid = 50;
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var session = new Session(client, Interlocked.Increment(ref spid));
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>The databases: master and one SQLite file per database (name.mdf in the folder, or an attached file).</summary>
    public static class Catalog
    {
        public static string Folder;
        static readonly Dictionary<string, string> attached = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly List<Session> sessions = new List<Session>();
        static readonly object sync = new object();

        public static string PathOf(string name)
        {
            lock (sync)
            {
                string path;
                if (attached.TryGetValue(name, out path))
                    return path;
                var file = Directory.GetFiles(Folder, "*.mdf").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
                return file ?? Path.Combine(Folder, name + ".mdf");
            }
        }

        public static bool Exists(string name)
        {
            return File.Exists(PathOf(name));
        }

        public static List<string> Names()
        {
            lock (sync)
            {
                var names = Directory.GetFiles(Folder, "*.mdf").Select(Path.GetFileNameWithoutExtension).ToList();
                names.AddRange(attached.Keys.Where(k => File.Exists(attached[k]) && !names.Contains(k, StringComparer.OrdinalIgnoreCase)));
                return names.OrderBy(n => n.Equals("master", StringComparison.OrdinalIgnoreCase) ? "" : n).ToList();
            }
        }

        public static void Attach(string name, string path)
        {
            lock (sync)
                attached[name] = path;
        }

        public static SQLiteConnection Open(string name)
        {
            var connection = new SQLiteConnection("Data Source=" + PathOf(name) + ";FailIfMissing=True;Default Timeout=30;Flags=NoVerifyTypeAffinity");
            connection.Open();
            using (var command = new SQLiteCommand("PRAGMA foreign_keys=ON", connection))
                command.ExecuteNonQuery();
            return connection;
        }

        public static void Create(string name)
        {
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new SqlError(15151, "Invalid database name '" + name + "'.");
            if (Exists(name))
                throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Folder, name + ".mdf")))
            {
                connection.Open();
                using (var command = new SQLiteCommand("PRAGMA journal_mode=WAL", connection))
                    command.ExecuteNonQuery();
            }
        }

        /// <summary>Drops a database; as with SINGLE_USER WITH ROLLBACK IMMEDIATE, other sessions using it let it go first.</summary>
        public static void Drop(string name, Session by)
        {
            if (!Exists(name))
                throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
            if (name.Equals("master", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(3708, "Cannot drop the database 'master' because it is a system database.");
            if (by.Database.Equals(name, StringComparison.OrdinalIgnoreCase))
                throw new SqlError(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
            List<Session> users;
            lock (sync)
                users = sessions.Where(s => s != by && s.Database.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var session in users)
                if (!session.Detach())
                    throw new SqlError(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
            var path = PathOf(name);
            foreach (var file in new[] { path, path + "-wal", path + "-shm", path + "-journal" })
                File.Delete(file);
            lock (sync)
                attached.Remove(name);
        }

        public static void Register(Session session)
        {
            lock (sync)
                sessions.Add(session);
        }

        public static void Unregister(Session session)
        {
            lock (sync)
                sessions.Remove(session);
        }

        /// <summary>The rows of master..sysdatabases / sys.databases as a SQLite query.</summary>
        public static string DatabasesQuery()
        {
            var names = Names();
            return string.Join(" UNION ALL ", names.Select((name, i) =>
            {
                var created = TSql.Quote(Types.DateText(File.GetCreationTime(PathOf(name))));
                return "SELECT " + TSql.Quote(name) + " COLLATE NOCASE AS name, " + (i + 1) + " AS dbid, " + (i + 1) + " AS database_id, " +
                       created + " AS crdate, " + created + " AS create_date";
            }));
        }
    }
}
