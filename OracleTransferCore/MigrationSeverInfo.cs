/*
 * Holds the details for one migration server: a server name, user name, password, prefix and
 * postfix. The constructor stores each one as given, and a matching property reads or replaces
 * each one with no checks.
 */
namespace OracleTransferCore
{
    /// <summary>
    /// Summary description for MigrationSeverInfo.
    /// </summary>
    public class MigrationSeverInfo
    {
        string serverName;
        string password;
        string prefix;
        string postfix;
        string userName;

        /// <summary>
        /// Parameters come in a different order from the field declarations, so callers must pass
        /// the user name second and the password third. Null or empty arguments are stored
        /// unchanged.
        /// </summary>
        public MigrationSeverInfo(string serverName, string userName, string password, string prefix, string postfix)
        {
            this.serverName = serverName;
            this.userName = userName;
            this.password = password;
            this.prefix = prefix;
            this.postfix = postfix;
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public string Postfix
        {
            get { return postfix; }
            set { postfix = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
    }
}
