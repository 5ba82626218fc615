/*
 * Ties a database transaction to a scope object. The constructor opens a connection, begins a
 * transaction and pushes it onto a stack kept in Sitecore.Context.Items under StackName; Dispose
 * pops it and then commits or rolls back. Commit and Rollback only set a flag, so the outcome is
 * decided at disposal. Scopes must be disposed in reverse order of creation, because Dispose pops
 * whatever is on top.
 */
using System;
using System.Collections;
using System.Data;
using Sitecore.Diagnostics;
namespace Sitecore.Data.DataProviders.MySql {
    public abstract class TransactionScopeBase : IDisposable {
        /// <summary>
        /// False until Commit is called, so a scope disposed without Commit rolls back, and a later
        /// Rollback undoes an earlier Commit.
        /// </summary>
        internal bool committed;
        internal IDbConnection connection;
        internal IDbTransaction transaction;
        public abstract string StackName {
            get;
        }
        protected abstract IDbConnection CreateConnection(string connectionString);
        protected Stack TransactionStack {
            get {
                Stack stack = Sitecore.Context.Items[StackName] as Stack;
                if (stack == null) {
                    stack = new Stack();
                    Sitecore.Context.Items[StackName] = stack;
                }
                return stack;
            }
        }
        public TransactionScopeBase(string connectionString) {
            OpenTransaction(connectionString);
        }
        protected virtual void OpenTransaction(string connectionString) {
            connection = CreateConnection(connectionString);
            connection.Open();
            transaction = connection.BeginTransaction();
            PushTransaction();
        }
        internal void PushTransaction() {
            TransactionStack.Push(transaction);
        }
        internal void PopTransaction() {
            TransactionStack.Pop();
        }
        public void Commit() {
            committed = true;
        }
        public void Rollback() {
            committed = false;
        }
        public void Dispose() {
            try {
                PopTransaction();
                if (committed) {
                    transaction.Commit();
                } else {
                    transaction.Rollback();
                }
            } finally {
                // Runs even when Pop, Commit or Rollback throws, so the connection is closed in
                // every case.
                connection.Close();
            }
        }
    }
}
