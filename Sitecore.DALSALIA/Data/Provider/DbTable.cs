/*
 * Represents a database table bound to a provider, supporting row counts, streamed reads and
 * parameterized inserts. Reading goes through Records, which creates a fresh DbEnumerator with the
 * provider's output adapters and read-side ignore rules on each enumeration. Writing needs
 * BeginLoadData first: it opens a connection, prepares one INSERT from the table's non-ignored
 * columns and stores it in insert, which also acts as a lock. RiskyInsert then reuses that command
 * for each record and raises Inserted after each successful execution. The caller owns the
 * connection BeginLoadData returns.
 */
namespace Sitecore.DALSALIA.Data.Provider {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Sitecore.DALSALIA.Data.Event;
    using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;
    using Sitecore.DALSALIA.Data.Provider.Utility;
    using Sitecore.DALSALIA.Schema;
    using Sitecore.DALSALIA.Diagnostic;

    public class DbTable : Table, IDbTable {
        private readonly IDbProvider provider;
        /// <summary>
        /// Set by BeginLoadData; fixes both the INSERT column list and the order in which
        /// RiskyInsert adds parameters.
        /// </summary>
        private IEnumerable<Column> columns;
        private IDbCommand insert;

        public DbTable(IDbProvider provider, string name)
            : base(name) {
            this.provider = provider;
        }

        /// <summary>
        /// The provider stays null here, so only the members inherited from Table are usable.
        /// </summary>
        internal DbTable(string name)
            : base(name) {}

        /// <summary>
        /// Disposing clears the insert command, releasing the lock that BeginLoadData checks.
        /// </summary>
        private class ConnectionHolder : IDisposable {
            readonly DbTable _table;

            public ConnectionHolder(DbTable table) {
                _table = table;
            }

            #region IDisposable Members

            public void Dispose() {
                _table.insert = null;
            }

            #endregion
        }

        public IDbProvider Provider {
            get { return this.provider; }
        }

        public IEnumerable<DbRecord> Records {
            get { return new DbRecordCollection(this); }
        }

        public long Count() {
            // Uses its own connection, closed by the using block, separate from any insertion in
            // progress.
            using (var connection = this.provider.CreateConnection()) {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandText = string.Format("SELECT COUNT(*) FROM {0}", this.provider.WildCard.FormatName(this.Name));

                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        internal IDbConnection BeginLoadData() {
            // A non-null insert means a load was started and not cleared, so a second one is
            // refused.
            Assert.IsNull(this.insert, "Table is locked by another insertion.");
            var connection = this.provider.CreateConnection();
            connection.Open();
            this.insert = connection.CreateCommand();
            // Columns come from the live schema minus those the adapter ignores for this table.
            this.columns = AdapterUtil.ClearIgnoreColumns(this.provider.Adapter.IgnoreColumns, SchemaManager.GetColumns(connection, this.provider.WildCard.FormatName(this.Name)), Name);
            var names = this.provider.WildCard.FormatNames(this.columns);
            var parameters = this.provider.WildCard.FormatParameters(this.columns);
            var tableName = this.provider.WildCard.FormatName(this.Name);
            this.insert.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, names, parameters);
            return connection;
        }

        internal void RiskyInsert(DbRecord record, TransactionPacket.AttachCommand attach) {
            Assert.IsNotNull(this.insert, "Table is not initialized for insertion.");
            // The incoming record is run through the provider's input adapters and ignore rules
            // before any parameter is built.
            var adaptedRecord = AdapterUtil.Adapt(this.provider.Adapter.InAdapters, this.provider.Adapter.IgnoreColumns, record, this.Name);
            // Lets the caller act on the shared command before each execution.
            attach.Invoke(this.insert);
            // The command is reused for every row, so the previous record's parameters are removed
            // first.
            this.insert.Parameters.Clear();

            //make sure the fields are in the correct order.
            foreach (var column in this.columns) {
                Field field = adaptedRecord.GetField(column);
                
                if (field == null)
                    Assert.IsNotNull(field, "Cannot find field." + column.Name);

                var parameter = this.insert.CreateParameter();
                parameter.ParameterName = this.provider.WildCard.FormatParameter(field.Column.Name);
                parameter.Value = field.Value;
                this.insert.Parameters.Add(parameter);
            }

            try {
                this.insert.ExecuteNonQuery();
                // Inserted fires only after ExecuteNonQuery succeeds, and it carries the adapted
                // record.
                this.OnRecordInserted(this, new RecordInsertedArgs(adaptedRecord, this));
            }
            catch (Exception ex) {
                throw new Exception(ex.Message, ex);
            }
        }

        #region Events
        public event EventHandler<RecordInsertedArgs> Inserted;
        protected void OnRecordInserted(object sender, RecordInsertedArgs args) {
            // Copying the delegate to a local means the null check and the call see the same
            // subscriber list.
            EventHandler<RecordInsertedArgs> handler = this.Inserted;
            if (handler != null)
                handler(sender, args);
        }
        #endregion Events

        private class DbRecordCollection : IEnumerable<DbRecord> {
            private readonly DbTable table;

            public DbRecordCollection(DbTable table) {
                this.table = table;
            }

            #region IEnumerable Members
            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            #endregion
            #region IEnumerable<DbRecord> Members
            public IEnumerator<DbRecord> GetEnumerator() {
                //note that we want to check read, not write
                var columns = from i in this.table.provider.Adapter.IgnoreColumns where !i.IgnoreOnlyInsert select i;
                return new DbEnumerator(this.table, this.table.provider.Adapter.OutAdapters, columns);
            }

            #endregion
        }
    }
}
