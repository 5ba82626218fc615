/*
 * Holds one row as an ordered list of Field objects copied from an IDataRecord, with name lookup
 * that ignores case. Cloning builds a new list holding the same Field instances, so removing or
 * replacing fields in a copy leaves the source list unchanged. RemoveField and ReplaceField edit
 * the list in place and do nothing when the given field is not present.
 */
namespace Sitecore.DALSALIA.Data.Provider {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class DbRecord : ICloneable {
        private readonly List<Field> fields;

        public DbRecord(IDataRecord record) {
            this.fields = new List<Field>();
            for (int i = 0; i < record.FieldCount; i++) {
                this.fields.Add(new Field(record.GetName(i), record.GetFieldType(i), record.GetValue(i)));
            }
        }

        private DbRecord(DbRecord record) {
            this.fields = new List<Field>(record.fields.ToArray());
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <value>The fields.</value>
        public IList<Field> Fields {
            get { return this.fields; }
        }

        /// <summary>
        /// Gets a deep clone of the record.
        /// </summary>
        public DbRecord Clone() {
            return ((ICloneable)this).Clone() as DbRecord;
        }

        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <param name="name">The name.</param>
        public Field GetField(string name) {
            // Find returns the first match or null, so with duplicate column names the earliest
            // field wins.
            return this.fields.Find(s => s.Column.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <param name="column">The column.</param>
        public Field GetField(Column column) {
            return this.GetField(column.Name);
        }


        public IEnumerable<string> GetFieldNames() {
            return from field in this.fields select field.Column.Name;
        }

        #region ICloneable Members
        object ICloneable.Clone() {
            return new DbRecord(this);
        }

        #endregion
        #region Internal Methods
        internal void RemoveField(Field field) {
            var index = this.fields.IndexOf(field);
            if (index > -1)
                this.fields.Remove(field);
        }

        internal void ReplaceField(Field oldField, Field newField) {
            // Fields compare by reference here, so passing the same instance skips the edit.
            if (oldField == newField)
                return;

            var index = this.fields.IndexOf(oldField);
            // Inserting at the old index before removing keeps the new field in the old field's
            // position; e.g. replacing b in [a,b,c] with x gives [a,x,b,c] and then [a,x,c].
            if (index > -1) {
                this.fields.Insert(index, newField);
                this.fields.Remove(oldField);
            }
        }
        #endregion
    }
}
