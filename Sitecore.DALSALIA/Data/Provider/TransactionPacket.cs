/*
 * Runs a caller's query delegate inside a transaction that the query can commit in stages. Execute
 * opens the connection if needed, begins a transaction and hands the query two callbacks: one
 * commits and starts a fresh transaction, the other enlists a command in the current transaction.
 * A final commit follows the query, and any exception triggers a rollback and is then rethrown.
 * Dispose runs in finally after every call.
 */
namespace Sitecore.DALSALIA.Data.Provider
{
    using System;
    using System.Data;

    internal class TransactionPacket : IDisposable
    {
        private IDbTransaction transaction;

        public TransactionPacket(IDbConnection connection)
        {
            this.Connection = connection;
        }

        public IDbConnection Connection { get; private set; }

        public void Execute(ExeQuery query)
        {
            if (this.Connection.State != ConnectionState.Open)
            {
                this.Connection.Open();
            }

            try
            {
                this.transaction = this.Connection.BeginTransaction();
                try
                {
                    // Each command the query creates must go through attach, because the current
                    // transaction object changes after every commit callback.
                    query(this.CommitPacket, this.TransactionAttach);

                    this.transaction.Commit();
                }
                catch (Exception)
                {
                    try
                    {
                        // The rollback covers only work done since the last commit callback, so
                        // earlier packets stay committed. Errors from the rollback itself are
                        // swallowed so that the query's exception is the one rethrown.
                        this.transaction.Rollback();
                    }
                    catch
                    {
                    }

                    throw;
                }
            }
            finally
            {
                // Disposing here also closes the connection, even when the caller opened it before
                // calling Execute.
                this.Dispose();
            }
        }

        private void CommitPacket()
        {
            this.transaction.Commit();
            this.transaction = this.Connection.BeginTransaction();
        }

        private void TransactionAttach(IDbCommand command)
        {
            command.Transaction = this.transaction;
        }

        public void Dispose()
        {
            if (this.transaction != null)
            {
                this.transaction.Dispose();
            }

            if (this.Connection.State == ConnectionState.Open)
            {
                this.Connection.Close();
            }
        }

        public delegate void AttachCommand(IDbCommand command);

        public delegate void ExeQuery(QueryCommit commit, AttachCommand attach);

        public delegate void QueryCommit();
    }
}
