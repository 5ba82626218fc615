/*
 * Pairs a table name with a defColName value in two public, mutable fields; the class is visible
 * only inside this assembly.
 */
namespace OracleTransferCore
{
    /// <summary>
    /// Summary description for TableInfo.
    /// </summary>
    class TableInfo
    {
        public string tableName;
        public string defColName;

        public TableInfo(string tableName, string defColName)
        {
            this.defColName = defColName;
            this.tableName = tableName;
        }
    }
}
