/*
 * Exposes the transaction of the innermost open MySQL scope by reading the same
 * Sitecore.Context.Items stack that TransactionScopeBase fills under StackKey, and supplies
 * MySqlConnection as the connection for new scopes.
 */
using System.Collections;
using System.Data;
using Sitecore.Diagnostics;
using MySql.Data.MySqlClient;
namespace Sitecore.Data.DataProviders.MySql {
    public class MySqlTransactionScope : TransactionScopeBase {
        internal static readonly string StackKey = "Sitecore.Data.DataProviders.MySql.MySqlTransactionScope";
        public override string StackName {
            get {
                return StackKey;
            }
        }
        public static IDbTransaction CurrentTransaction {
            get {
                Stack stack = Sitecore.Context.Items[StackKey] as Stack;
                // No stack or an empty one means no scope is open; otherwise Peek gives the most
                // recently opened scope that has not yet been disposed.
                if (stack == null || stack.Count == 0) {
                    return null;
                }
                return stack.Peek() as IDbTransaction;
            }
        }
        public MySqlTransactionScope(string connectionString) : base(connectionString) {
        }
        protected override IDbConnection CreateConnection(string connectionString) {
            return new MySqlConnection(connectionString);
        }
    }
}
