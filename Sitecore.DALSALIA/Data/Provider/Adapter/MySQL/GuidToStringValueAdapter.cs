/*
 * Replaces a Guid value with a string field of the same column name that holds Guid.ToString(),
 * the 36-character hyphenated form; any other value passes through unchanged.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter.MySQL
{
    using System;

    public class GuidToStringValueAdapter : IAdapter
    {
        #region Implemented Interfaces

        #region IAdapter

        public Field Adapt(Field field, string tableName)
        {
            if (field.Value is Guid)
            {
                return new Field(field.Column.Name, typeof(string), field.Value.ToString());
            }
            else
            {
                return field;
            }
        }

        #endregion

        #endregion
    }
}
