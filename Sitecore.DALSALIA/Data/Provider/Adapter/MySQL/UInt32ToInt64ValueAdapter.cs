/*
 * Widens every UInt32 column to Int64, keeping DBNull values as they are.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter.MySQL {
    public class UInt32ToInt64ValueAdapter : BaseAdapter {
        private readonly int hashUInt32 = typeof(uint).ToString().GetHashCode();

        public override Field Convert(Field field) {
            // A boxed uint must be unboxed as uint before widening; unboxing straight to long
            // throws. Example: 4294967295 stays 4294967295.
            return new Field(field.Column.Name, typeof(long), field.Value is System.DBNull ? field.Value : (long)(uint)field.Value);
        }

        public override bool IsCanBeProcessed(Field field, string tableName) {
            if (field.Column.Type.GetHashCode() == hashUInt32) {
                return true;
            }
            return false;
        }
    }
}
