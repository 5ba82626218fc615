/*
 * Holds a service name and a prefix. Both are set together by the constructor, and each has a
 * read-write property that stores any value, including null, without checking.
 */
namespace OracleTransferCore
{
    /// <summary>
    /// Summary description for OracleMigrationSeverInfo.
    /// </summary>
    public class OracleMigrationSeverInfo
    {
        string serviceName;
        string prefix;

        public OracleMigrationSeverInfo(string serviceName, string prefix)
        {
            this.serviceName = serviceName;
            this.prefix = prefix;
        }

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }
    }
}
