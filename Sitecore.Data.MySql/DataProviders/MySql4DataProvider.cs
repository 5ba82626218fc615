/*
 * Stores item fields and properties in MySQL through plain SQL plus one p_UpdateField call, using
 * EmulationProcedureAdapter. WriteField looks up the versions row for item, language and version,
 * creates it with InsertVersion when it is absent, and then hands the value to UpdateField.
 * Removals delete the matching fields row directly. Parameter arrays alternate names and values,
 * and the numbered placeholders follow the order of the pairs.
 */
using System;
using Sitecore.Data.DataProviders.MySql;
using Sitecore.Data.DataProviders.MySql.Procedures;
using Sitecore.Data.Items;
namespace Sitecore.Data.DataProviders {
    public class MySql4DataProvider : MySqlDataProviderBase {
        public MySql4DataProvider(string connection) : base(connection) {
        }
        protected override ProcedureAdapter CreateProcedureAdapter() {
            return new EmulationProcedureAdapter();
        }
        protected override void UpdateItemFields(ItemDefinition item, ItemChanges changes) {
            if (changes.HasFieldsChanged) {
                FieldChangeList fieldChanges = changes.FieldChanges;
                // Holding SyncRoot keeps other code that takes the same lock from changing the
                // list while it is enumerated.
                lock (fieldChanges.SyncRoot) {
                    ID versionID = null;
                    foreach (FieldChange entry in fieldChanges) {
                        // Removals go to HandleFieldRemoval; every other entry goes through
                        // WriteField, which does its own version lookup for that entry's language
                        // and version.
                        if (entry.RemoveField) {
                            HandleFieldRemoval(item, entry);
                        } else {
                            if (versionID == null || versionID.IsNull) {
                                versionID = GetVersionID(item.ID, entry.Language, entry.Version);
                            }
                            WriteField(item, entry.Language, entry.Version, entry.FieldID, entry.Value, DateTime.Now);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes only the one fields row matching item, language, version and field ID; the
        /// versions row is left in place.
        /// </summary>
        protected virtual void HandleFieldRemoval(ItemDefinition item, FieldChange change) {
            CommandManager.Execute("DELETE FROM fields WHERE itemid={0} AND language={1} AND version={2} AND fieldid={3}", new object[] {
                "itemID", item.ID,
                "language", change.Language,
                "version", change.Version,
                "fieldID", change.FieldID
            });
        }
        public ID InsertVersion(ItemDefinition item, VersionUri versionUri) {
            // The new versions row gets a fresh ID, and both created and modified are set to the
            // current time; WriteField passes the returned ID to UpdateField.
            ID versionID = ID.NewID;
            CommandManager.Execute("INSERT INTO versions (id, itemid, language, version, created, modified) VALUES({0}, {1}, {2}, {3}, {4}, {5})", new object[] {
                "versionID", versionID,
                "itemID", item.ID,
                "language", versionUri.Language,
                "version", versionUri.Version,
                "now", DateTime.Now,
                "now", DateTime.Now
            });
            return versionID;
        }
        public int UpdateField(ID fieldID, ID versionID, string value) {
            System.Collections.ArrayList values = CommandManager.GetValues("CALL p_UpdateField({0},{1},{2},{3})", new object[] {
                "fieldID", fieldID,
                "versionID", versionID,
                "value", value,
                "now", DateTime.Now
            });
            // Result is the first value p_UpdateField yields, converted to int, or 0 when the call
            // yields no values.
            int result = 0;
            if (values.Count >= 1) {
                result = Convert.ToInt32(values[0]);
            }
            return result;
        }
        protected override void WriteField(ItemDefinition item, Globalization.Language language, Version version, ID fieldID, string value, DateTime updated) {
            ID versionID = GetVersionID(item.ID, language, version);
            // Null means GetVersionID found no versions row, so one is created first; later writes
            // to the same version then find it.
            if (versionID == null) {
                versionID = InsertVersion(item, new VersionUri(language, version));
            }
            UpdateField(fieldID, versionID, value);
        }
        public override bool SetProperty(string name, string value, CallContext context) {
            // The count picks INSERT when it is 0 and UPDATE otherwise, so a new name is inserted.
            // If no count comes back, nothing is written, yet true is still returned.
            System.Collections.ArrayList values = CommandManager.GetValues("SELECT COUNT(*) FROM properties WHERE name={0}", new object[] {
                "name", name,
                "value", value
            });
            if (values.Count >= 1) {
                if (Convert.ToInt32(values[0]) == 0) {
                    CommandManager.Execute("INSERT INTO properties (name, value) VALUES({0}, {1})", new object[] {
                        "name", name,
                        "value", value
                    });
                } else {
                    CommandManager.Execute("UPDATE properties SET value={1} WHERE name={0}", new object[] {
                        "name", name,
                        "value", value
                    });
                }
            }
            return true;
        }
        public override bool RemoveProperty(string name, bool isPrefix, CallContext context) {
            // With isPrefix, a trailing % is added for LIKE, so "Foo" deletes both "Foo" and
            // "FooBar"; without it, only an exact name match is deleted.
            if (isPrefix) {
                CommandManager.Execute("DELETE FROM properties WHERE name LIKE({0})", new object[] {
                    "name", name + "%"
                });
            } else {
                CommandManager.Execute("DELETE FROM properties WHERE name={0}", new object[] {
                    "name", name
                });
            }
            return true;
        }
        public ID GetVersionID(ID itemID, Globalization.Language language, Version version) {
            System.Collections.ArrayList values = CommandManager.GetValues("SELECT id FROM versions WHERE itemID={0} AND language={1} AND version={2}", new object[] {
                "itemID", itemID,
                "Language", language,
                "Version", version
            });
            // The first matching id is parsed from its string form; null means there is no
            // versions row, which WriteField relies on.
            if (values.Count >= 1) {
                return ID.Parse(Convert.ToString(values[0]));
            }
            return null;
        }
        public virtual ID GetVersionID(ID itemID, VersionUri version) {
            return GetVersionID(itemID, version.Language, version.Version);
        }
    }
}
