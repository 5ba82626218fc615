/*
 * Stores item fields and properties in MySQL by sending each change to a stored procedure through
 * NativeProcedureAdapter. UpdateItemFields walks the change list, calling p_DeleteField for
 * removals and p_WriteField through WriteField for every other entry. Properties go through
 * p_SetProperty and p_RemoveProperty. No version lookup or insert-versus-update choice is made in
 * this class.
 */
using System;
using Sitecore.Data.DataProviders.MySql;
using Sitecore.Data.DataProviders.MySql.Procedures;
using Sitecore.Data.Items;
namespace Sitecore.Data.DataProviders {
    public class MySql5DataProvider : MySqlDataProviderBase {
        public MySql5DataProvider(string connection) : base(connection) {
        }
        protected override ProcedureAdapter CreateProcedureAdapter() {
            return new NativeProcedureAdapter();
        }
        protected override void UpdateItemFields(ItemDefinition item, ItemChanges changes) {
            if (changes.HasFieldsChanged) {
                FieldChangeList fieldChanges = changes.FieldChanges;
                // Locking SyncRoot keeps code that takes the same lock from changing the list
                // during the loop.
                lock (fieldChanges.SyncRoot) {
                    foreach (FieldChange entry in fieldChanges) {
                        if (entry.RemoveField) {
                            CommandManager.Execute("CALL p_DeleteField({0}, {1}, {2}, {3})", new object[] {
                                "itemID", item.ID,
                                "language", entry.Language,
                                "version", entry.Version,
                                "fieldID", entry.FieldID
                            });
                        } else {
                            WriteField(item, entry.Language, entry.Version, entry.FieldID, entry.Value, DateTime.Now);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The caller's updated timestamp is passed on as the procedure's time argument.
        /// </summary>
        protected override void WriteField(ItemDefinition item, Globalization.Language language, Version version, ID fieldID, string value, DateTime updated) {
            CommandManager.Execute("CALL p_WriteField({0}, {1}, {2}, {3}, {4}, {5})", new object[] {
                "itemID", item.ID,
                "language", language,
                "version", version,
                "fieldID", fieldID,
                "value", value,
                "now", updated
            });
        }
        public override bool SetProperty(string name, string value, CallContext context) {
            CommandManager.Execute("CALL p_SetProperty({0}, {1})", new object[] {
                "name", name,
                "value", value
            });
            return true;
        }
        public override bool RemoveProperty(string name, bool isPrefix, CallContext context) {
            CommandManager.Execute("CALL p_RemoveProperty({0}, {1})", new object[] {
                "name", name,
                "isPrefix", isPrefix ? 1 : 0
            });
            return true;
        }
    }
}
