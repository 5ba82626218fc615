/*
 * Maps a prefix and key to an ID, a parent ID and custom data in the MySQL idtable table, with a
 * Cache named MySqlIDTable in front of single-key lookups. Add writes the row and then caches it.
 * GetID checks the cache first and fills it from the database on a miss. Remove deletes the row
 * and then evicts it, all under the cache key prefix + key. GetKeys, the reverse lookup by ID,
 * always queries the database and never reads or fills the cache.
 */
using System.Collections;
using System.Data;
using Sitecore.Caching;
using Sitecore.Data.DataProviders.MySql;
using Sitecore.Data.DataProviders.MySql.Procedures;
using Sitecore.Diagnostics;
namespace Sitecore.Data.IDTables {
    public class MySqlIDTable : IDTableProvider {
        internal Sitecore.Caching.Cache cache;
        internal Sitecore.Data.DataProviders.MySql.CommandManager commandManager;
        protected CommandManager CommandManager {
            get {
                return commandManager;
            }
        }
        /// <summary>
        /// Both arguments are asserted as strings, and cacheSize is parsed by Cache.ParseSizeString
        /// into the size given to the cache.
        /// </summary>
        public MySqlIDTable(string connectionString, string cacheSize) {
            Error.AssertString(connectionString, "connectionString", false);
            Error.AssertString(cacheSize, "cacheSize", false);
            commandManager = new CommandManager(connectionString, new TextProcedureAdapter());
            this.cache = new Cache("MySqlIDTable", Cache.ParseSizeString(cacheSize));
        }
        public override void Add(IDTableEntry entry) {
            Error.AssertObject(entry, "entry");
            string sql = "INSERT INTO idtable (prefix, entrykey, entryid, parentid, customdata) VALUES({0}, {1}, {2}, {3}, {4})";
            // IDs are written in string form; GetID and GetKeys parse them back with ID.Parse, and
            // GetKeys matches on id.ToString().
            object[] parameters = new object[] {
                "prefix",
                entry.Prefix,
                "key",
                entry.Key,
                "id",
                entry.ID.ToString(),
                "parentID",
                entry.ParentID.ToString(),
                "customData",
                entry.CustomData
            };
            CommandManager.Execute(sql, parameters);
            // If Execute throws, this line is not reached, so the entry is not cached.
            cache.Add(entry.Prefix + entry.Key, entry);
        }
        public override IDTableEntry GetID(string prefix, string key) {
            IDTableEntry entry = cache[prefix + key] as IDTableEntry;
            if (entry != null) {
                return entry;
            }
            string sql = "SELECT entryid, parentid, customdata FROM idtable WHERE prefix={0} AND entrykey={1}";
            // A null key throws at key.ToString(), after the cache check has already run.
            object[] parameters = new object[4] {
                "prefix",
                prefix,
                "key",
                key.ToString()
            };
            IDataReader dataReader = CommandManager.ExecuteReader(sql, parameters);
            if (dataReader != null) {
                try {
                    // Only the first matching row is used. When there is none, null is returned
                    // and nothing is cached, so every miss for that key queries again.
                    if (dataReader.Read()) {
                        ID id = ID.Parse(dataReader.GetValue(0));
                        ID parentID = ID.Parse(dataReader.GetValue(1));
                        string customData = StringUtil.GetString(dataReader.GetValue(2));
                        IDTableEntry iDTableEntry = new IDTableEntry(prefix, key, id, parentID, customData);
                        cache.Add(prefix + key, iDTableEntry);
                        return iDTableEntry;
                    }
                } finally {
                    // Closing in finally releases the reader whether a row is found, parsing
                    // throws or the method returns early.
                    dataReader.Close();
                }
            }
            return null;
        }
        public override IDTableEntry[] GetKeys(string prefix, ID id) {
            string sql = "SELECT entrykey, parentid, customdata FROM idtable WHERE prefix={0} AND entryid={1}";
            object[] parameters = new object[4] {
                "prefix",
                prefix,
                "id",
                id.ToString()
            };
            IDataReader dataReader = CommandManager.ExecuteReader(sql, parameters);
            if (dataReader != null) {
                ArrayList arrayList;
                try {
                    arrayList = new ArrayList();
                    while (dataReader.Read()) {
                        string key = StringUtil.GetString(dataReader.GetValue(0));
                        ID parentID = ID.Parse(dataReader.GetValue(1));
                        string customData = StringUtil.GetString(dataReader.GetValue(2));
                        IDTableEntry iDTableEntry = new IDTableEntry(prefix, key, id, parentID, customData);
                        arrayList.Add(iDTableEntry);
                    }
                    // No matching rows give an empty array; null is returned only when
                    // ExecuteReader yields no reader.
                    return arrayList.ToArray(typeof(IDTableEntry)) as IDTableEntry[];
                } finally {
                    dataReader.Close();
                }
            }
            return null;
        }
        public override void Remove(string prefix, string key) {
            string sql = "DELETE FROM idtable WHERE prefix={0} AND entrykey={1}";
            object[] parameters = new object[4] {
                "prefix",
                prefix,
                "key",
                key.ToString()
            };
            CommandManager.Execute(sql, parameters);
            // Evicting after the delete stops GetID from serving the removed entry from the cache.
            cache.Remove(prefix + key);
        }
    }
}
