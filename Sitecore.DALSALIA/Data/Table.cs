/*
 * Holds a table name given directly or read from a DataRow's TABLE_NAME column, which is asserted
 * present before the string cast.
 */
namespace Sitecore.DALSALIA.Data {
    using System.Data;

    public class Table {
        private static readonly string TABLENAME = "TABLE_NAME";

        public Table(string name) {
            this.Name = name;
        }

        public Table(DataRow row) {
            Diagnostic.Assert.ArgumentNotNull(row[Table.TABLENAME], Table.TABLENAME);
            this.Name = row[Table.TABLENAME] as string;
        }

        public string Name { get; private set; }
    }
}
