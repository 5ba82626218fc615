/*
 * Names one table column to skip, optionally only on inserts. The constructor rejects a null or
 * empty table or column name through Assert before storing the values.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter.Ignore
{
    using Sitecore.DALSALIA.Diagnostic;

    public class IgnoreColumn
    {
        public IgnoreColumn(string tableName, string columnName, bool ignoreOnlyInsert)
        {
            Assert.ArgumentNotNullOrEmpty(tableName, "tableName");
            Assert.ArgumentNotNullOrEmpty(columnName, "columnName");

            this.TableName = tableName;
            this.ColumnName = columnName;
            this.IgnoreOnlyInsert = ignoreOnlyInsert;
        }

        public string ColumnName { get; private set; }

        public bool IgnoreOnlyInsert { get; private set; }

        public string TableName { get; private set; }
    }
}
