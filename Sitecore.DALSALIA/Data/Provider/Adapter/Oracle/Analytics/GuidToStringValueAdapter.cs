/*
 * Turns any Guid value into its string form under a string column of the same name; other fields
 * pass through.
 */
using System;

namespace Sitecore.DALSALIA.Data.Provider.Adapter.Oracle.Analytics {
    public class GuidToStringValueAdapter : IAdapter {
        public Field Adapt(Field field, string tableName) {
            if (field.Value is Guid) { 
                return new Field(field.Column.Name, typeof(string), field.Value.ToString());
            }
            return field;
        }
    }
}
