/*
 * Answers schema requests for an Oracle connection, and recognizes only the "tables" collection.
 * GetSchema requires an open connection, lowercases the collection name and asks
 * GetSchemaInternal, which subclasses can override to add collections. A null answer from
 * GetSchemaInternal becomes an OracleDbException. For tables, a three-column DataTable is filled
 * from USER_TABLES.
 */
namespace Sitecore.DALSALIA.Data.Oracle
{
    using System.Data;
    using System.Globalization;

    using Sitecore.DALSALIA.Data.Provider.Oracle;

    internal class OracleSchemaProvider
    {
        public OracleSchemaProvider(OracleConnection connectionToUse)
        {
            this.Connection = connectionToUse;
        }

        protected OracleConnection Connection { get; private set; }

        public virtual DataTable GetSchema(string collection)
        {
            // GetTables runs its query on this connection and never opens it, so the state must be
            // checked first.
            if (this.Connection.State != ConnectionState.Open)
            {
                throw new OracleDbException("GetSchema can only be called on an open connection.");
            }

            // Lowercasing with the invariant culture makes the match case-insensitive: "Tables"
            // and "TABLES" both become "tables".
            collection = collection.ToLower(CultureInfo.InvariantCulture);

            DataTable schemaTable = this.GetSchemaInternal(collection);
            if (schemaTable == null)
            {
                throw new OracleDbException("Invalid collection name");
            }

            return schemaTable;
        }

        /// <summary>
        /// Calling this directly skips the open-connection check that GetSchema performs.
        /// </summary>
        public virtual DataTable GetTables()
        {
            var dataTable = new DataTable("Tables");
            dataTable.Columns.Add("TABLE_CATALOG", typeof(string));
            dataTable.Columns.Add("TABLE_SCHEMA", typeof(string));
            dataTable.Columns.Add("TABLE_NAME", typeof(string));

            this.FindTables(dataTable);
            return dataTable;
        }

        protected virtual DataTable GetSchemaInternal(string collection)
        {
            if (collection == "tables")
            {
                return this.GetTables();
            }

            return null;
        }

        private void FindTables(DataTable schemaTable)
        {
            IDbCommand command = this.Connection.CreateCommand();
            // The subquery drops every name that also appears in USER_MVIEWS. Only TABLE_NAME is
            // set, so TABLE_CATALOG and TABLE_SCHEMA stay DBNull in every row.
            command.CommandText =
                "SELECT TABLE_NAME FROM USER_TABLES WHERE TABLE_NAME NOT IN (SELECT MVIEW_NAME FROM USER_MVIEWS)";

            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DataRow row = schemaTable.NewRow();
                    row["TABLE_NAME"] = reader.GetString(0);
                    schemaTable.Rows.Add(row);
                }
            }
        }
    }
}
