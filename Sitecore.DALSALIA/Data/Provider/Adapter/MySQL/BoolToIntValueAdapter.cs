/*
 * Value adapters between bool and int. BoolToIntValueAdapter turns a bool value into an int field
 * with the same column name, 1 for true and 0 for false, and returns every other field unchanged.
 * IntToBoolValueAdapter turns int-typed columns into bool fields when its check allows it.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter.MySQL
{
    public class BoolToIntValueAdapter : IAdapter
    {
        #region IAdapter Implementation

        public Field Adapt(Field field, string tableName)
        {
            if (field.Value is bool)
            {
                return new Field(field.Column.Name, typeof(int), (bool)field.Value ? 1 : 0);
            }
            else
            {
                return field;
            }
        }

        #endregion
    }

    public class IntToBoolValueAdapter : BaseAdapter
    {
        #region Static Fields

        private static readonly int intTypeHashCode = typeof(int).ToString().GetHashCode();

        #endregion

        #region Public Methods

        public override Field Convert(Field field)
        {
            // Only 1 becomes true; any other int, such as 2 or -1, becomes false.
            return new Field(field.Column.Name, typeof(bool), ((int)field.Value == 1 ? 1 : 0) != 0);
        }

        public override bool IsCanBeProcessed(Field field, string tableName)
        {
            if (field.Column.Type.GetHashCode() == intTypeHashCode && !this.EqualWithBaseTypeOrNull(field, tableName))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
