/*
 * Supplies the SQL Server variant of the security conversion provider, passing the data API and
 * conversion provider to its base unchanged.
 */
using Sitecore.Data.DataProviders.Sql;
using Sitecore.V6DBConversion.Providers;

namespace Sitecore.V6DBConversion.Providers
{
    public class SqlServerSecurityConversionProvider : SecurityConversionProviderBase
    {
         public SqlServerSecurityConversionProvider(SqlDataApi sitecoreDataApi, DatabaseConversionProvider provider) : base(sitecoreDataApi, provider)
         {
         }
    }
}
