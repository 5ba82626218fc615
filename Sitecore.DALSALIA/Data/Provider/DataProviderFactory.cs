/*
 * Picks a data source implementation by looking for a marker substring in the given file string.
 */
namespace Sitecore.DALSALIA.Data.Provider {
    using Sitecore.DALSALIA.Data.Provider.MSSql;
    using Sitecore.DALSALIA.Data.Provider.MySql;
    using Sitecore.DALSALIA.Data.Provider.Oracle;

    public class DataProviderFactory {
        /// <summary>
        /// Checks run in order and are case-sensitive, so the first marker found wins; a string
        /// matching none returns null.
        /// </summary>
        public static IDataSource GetProvider(string file) {
            if (file.Contains("MSSql")) {
                return new MSSQLDataSource(file);
            }

            if (file.Contains("MySql.Data")) {
                return new MySQLDataSource(file);
            }

            if (file.Contains("oracle.dataaccess")) {
                return new OracleDataSource(file);
            }

            return null;
        }
    }
}
