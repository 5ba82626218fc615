using System;

namespace Sitecore.DALSALIA.Data.Event {
    public class TableNotFoundArgs : EventArgs {
        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName { get; private set; }

        public TableNotFoundArgs(string tableName) {
            this.TableName = tableName;
        }
    }
}
