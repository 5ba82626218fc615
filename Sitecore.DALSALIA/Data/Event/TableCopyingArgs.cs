using System;

namespace Sitecore.DALSALIA.Data.Event {
    public class TableCopyingArgs : EventArgs {
        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        public IDbTable Table { get; private set; }

        public TableCopyingArgs(IDbTable table) {
            this.Table = table;
        }
    }
}
