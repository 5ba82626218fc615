/*
 * Turns string-typed fields into Guid fields when BasisUtil.GetColumnType reports a different type
 * for that table and column.
 */
using System;

namespace Sitecore.DALSALIA.Data.Provider.Adapter.MySQL {
    public class StringToGuidValueAdapter : BaseAdapter {
        protected static readonly int stringTypeHashCode = typeof(string).ToString().GetHashCode();

        public override Field Convert(Field field) {
            // new Guid throws FormatException when the text is not a valid Guid.
            return new Field(field.Column.Name, typeof(Guid), new Guid(field.Value.ToString()));
        }

        public override bool IsCanBeProcessed(Field field, string tableName) {
            // A null BasisUtil result counts as a match, so it leaves the field unchanged.
            if (field.Column.Type.GetHashCode() == stringTypeHashCode && !EqualWithBaseTypeOrNull(field, tableName)) {
                return true;
            }
            return false;
        }
    }
}
