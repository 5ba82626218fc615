using System;
using Sitecore.DALSALIA.Data.Context;

namespace Sitecore.DALSALIA.Data.Event {
    public class DatabaseCreatedArgs : EventArgs {
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Gets the script output.
        /// </summary>
        /// <value>The script output.</value>
        public string ScriptOutput { get; private set; }

        public DatabaseCreatedArgs(string connectionString, string scriptOutput) {
            this.ConnectionString = connectionString;
            this.ScriptOutput = scriptOutput;
        }
    }
}
