/*
 * Turns DBNull into an empty string when BasisUtil.GetColumnType reports System.String for that
 * table and column.
 */
using System;
using Sitecore.DALSALIA.Utility;

namespace Sitecore.DALSALIA.Data.Provider.Adapter.Oracle {
    public class NotNullStringValueAdapter : BaseAdapter {
        public override Field Convert(Field field) {
            // Keeps the column and changes only the value.
            return new Field(field.Column, string.Empty);
        }

        public override bool IsCanBeProcessed(Field field, string tableName) {
            if ((field.Value is DBNull) && BasisUtil.GetColumnType(tableName, field.Column.Name) == typeof(string).ToString()) {
                return true;
            }
            return false;
        }
    }
}
