/*
 * Streams every row of one table over its own connection and reader, turning each row into a
 * DbRecord passed through output adapters and ignore rules. The constructor builds a SELECT *
 * command and calls Reset, which opens the connection and executes the reader, so the enumerator
 * is live as soon as it is created. MoveNext reads the next row and, at the end, calls Dispose,
 * which cancels the command and closes the reader and connection.
 */
namespace Sitecore.DALSALIA.Data.Provider {
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;

    using Sitecore.DALSALIA.Data.Provider.Adapter;
    using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;
    using Sitecore.DALSALIA.Data.Provider.Utility;

    internal class DbEnumerator : IEnumerator<DbRecord> {
        private readonly IEnumerable<IAdapter> adapters;
        private readonly IDbConnection connection;
        private readonly IEnumerable<IgnoreColumn> ignoreColumns;
        private readonly IDbCommand select;
        private readonly string tableName;
        private DbRecord current;
        private IDataReader reader;
        private IDataRecord record;

        public DbEnumerator(DbTable table, IEnumerable<IAdapter> adapters, IEnumerable<IgnoreColumn> ignoreColumns) {
            this.tableName = table.Name;
            this.adapters = adapters;
            this.ignoreColumns = ignoreColumns;
            this.connection = table.Provider.CreateConnection();
            this.select = connection.CreateCommand();
            // The table name is quoted by the provider's wildcard formatter before it is appended
            // to the query.
            this.select.CommandText = "SELECT * FROM " + table.Provider.WildCard.FormatName(this.tableName);
            this.Reset();
        }

		#region IEnumerator Implementation
        object IEnumerator.Current {
            get { return Current; }
        }

        public DbRecord Current {
            get { return this.current; }
        }

        public void Dispose() {
            // MoveNext disposes at the end and foreach disposes again: a closed connection has nothing to cancel.
            if (this.connection.State == ConnectionState.Closed)
                return;
            this.select.Cancel();
            this.reader.Close();
            this.connection.Close();
        }

        public bool MoveNext() {
            // The record field aliases the reader, so DbRecord copies the current row's values
            // before the next Read moves on.
            bool ret = this.reader.Read();
            if (ret)
                this.current = AdapterUtil.Adapt(this.adapters, this.ignoreColumns, new DbRecord(this.record), this.tableName);
            else
                this.Dispose();
            return ret;
        }

        public void Reset() {
            if (this.reader != null)
                this.reader.Close();
            // Reset may follow a partial enumeration, so the old reader and connection are closed
            // first; the assert rejects any leftover state other than Closed before reopening.
            if (this.connection.State == ConnectionState.Open)
                this.connection.Close();
            Diagnostic.Assert.IsTrue(this.connection.State == ConnectionState.Closed, "Connection is in invalid state: " + this.connection.State);
            this.connection.Open();
            this.reader = this.select.ExecuteReader();
            this.record = this.reader;
        }
		#endregion
	}
}
