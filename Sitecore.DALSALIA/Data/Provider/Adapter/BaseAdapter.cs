/*
 * Base for value adapters: Adapt asks the subclass's IsCanBeProcessed and returns Convert's new
 * field only on true, otherwise the same field.
 */
using Sitecore.DALSALIA.Utility;
namespace Sitecore.DALSALIA.Data.Provider.Adapter {
    public abstract class BaseAdapter : IAdapter {
        public abstract Field Convert(Field field);
        public abstract bool IsCanBeProcessed(Field field, string tableName);

        /// <summary>
        /// True when BasisUtil.GetColumnType knows no type for this table and column, or reports
        /// exactly the field's column type.
        /// </summary>
        public bool EqualWithBaseTypeOrNull(Field field, string tableName) {
            string value = BasisUtil.GetColumnType(tableName, field.Column.Name);
            return value == null || value == field.Column.Type;
        }

        public Field Adapt(Field field, string tableName) {
            if (IsCanBeProcessed(field, tableName)) {
                return Convert(field);
            }
            return field;
        }
    }
}
