/*
 * Two mirror adapters for the RolesInRoles applicationname column, name matched in any case. One
 * turns the fixed constant into an empty string; the other turns an empty string back into the
 * constant.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter.Oracle {
    public class NullApplicationNameAdapter : BaseAdapter {
        public override Field Convert(Field field) {
            return new Field(field.Column, string.Empty);
        }

        public override bool IsCanBeProcessed(Field field, string tableName) {
            if (tableName == "RolesInRoles" && field.Column.Name.ToLower() == "applicationname" && (string)field.Value == "1C3E8077ADB940168F06F27ED5695F3B") {
                return true;
            }
            return false;
        }
    }

    public class EmptyApplicationNameAdapter : BaseAdapter {
        public override Field Convert(Field field) {
            return new Field(field.Column, "1C3E8077ADB940168F06F27ED5695F3B");
        }

        public override bool IsCanBeProcessed(Field field, string tableName) {
            // "".Equals is false for DBNull or null, so only a real empty string converts.
            return tableName == "RolesInRoles" && field.Column.Name.ToLower() == "applicationname" && "".Equals(field.Value);
        }
    }
}
