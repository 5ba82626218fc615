using System;
using Sitecore.DALSALIA.Data.Provider;

namespace Sitecore.DALSALIA.Data.Event {
    public class RecordInsertedArgs : EventArgs {
        /// <summary>
        /// Gets the record.
        /// </summary>
        /// <value>The record.</value>
        public DbRecord Record { get; private set; }

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        public Table Table { get; private set; }

        public RecordInsertedArgs(DbRecord record, Table table) {
            this.Record = record;
            this.Table = table;
        }
    }
}
