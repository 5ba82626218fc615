/*
 * Wraps the connection that an OracleApiManager creates behind IDbConnection and gathers server
 * messages from the callback given at creation. HasMessage stays true until ResetMessage, while
 * Message holds the text of the latest callback. Open reconnects when called again, and Clone
 * builds a fresh wrapper from the original connection string and manager.
 */
using System;
namespace Sitecore.DALSALIA.Data.Provider.Oracle {
    using System.Collections.Generic;
    using System.Data;

    using Sitecore.Data.Provider.Oracle;

    public class OracleConnection : IDbConnection, ICloneable, IServerMessage {
        /// <summary>
        /// Kept for Clone; the ConnectionString property reads the inner connection instead, which
        /// its setter may have changed.
        /// </summary>
        private readonly string connectionString;
        private bool hasMessage;
        private bool isOpened;
        private string message;
        private OracleApiManager manager;

        public OracleConnection(string connectionString, OracleApiManager manager) {
            this.connectionString = connectionString;
            this.manager = manager;
            // Each callback overwrites message and then appends each error after a newline; e.g.
            // message "m" with errors "a" and "b" gives "m\na\nb".
            this.InnerConnection = manager.CreateConnection(connectionString, delegate(string message, IEnumerable<string> errors) {
                this.hasMessage = true;
                this.message = message;
                foreach (string str in errors)
                    this.message += "\n" + str;
            });
            this.IsDisposed = false;
        }

        public string ConnectionString {
            get { return this.InnerConnection.ConnectionString; }
            set { this.InnerConnection.ConnectionString = value; }
        }

        public int ConnectionTimeout {
            get { return this.InnerConnection.ConnectionTimeout; }
        }

        public string Database {
            get { return this.InnerConnection.Database; }
        }

        public ConnectionState State {
            get { return this.InnerConnection.State; }
        }

        public bool HasMessage {
            get { return this.hasMessage; }
        }

        public string Message {
            get { return this.message; }
        }

        public bool IsDisposed { get; private set; }

        private IDbConnection InnerConnection { get; set; }


        public object Clone() {
            return new OracleConnection(this.connectionString, this.manager);
        }

        public IDbTransaction BeginTransaction() {
            return this.InnerConnection.BeginTransaction();
        }

        public IDbTransaction BeginTransaction(IsolationLevel il) {
            return this.InnerConnection.BeginTransaction(il);
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through IDbConnection, and it always
        /// throws.
        /// </summary>
        void IDbConnection.ChangeDatabase(string databaseName) {
            throw new NotSupportedException();
        }

        public void Close() {
            this.InnerConnection.Close();
        }

        public IDbCommand CreateCommand() {
            return this.InnerConnection.CreateCommand();
        }

        /// <summary>
        /// The first call opens the connection; every later call closes and reopens it, whether it
        /// is open or closed, because isOpened is never reset.
        /// </summary>
        public void Open() {
            if (!this.isOpened) {
                this.InnerConnection.Open();
                this.isOpened = true;
            } else {
                this.InnerConnection.Close();
                this.InnerConnection.Open();
            }
        }

        public void Dispose() {
            this.InnerConnection.Dispose();
            this.IsDisposed = true;
        }

        public void ResetMessage() {
            // Only the flag is cleared; Message keeps its old text until the next callback
            // replaces it.
            this.hasMessage = false;
        }
    }
}
