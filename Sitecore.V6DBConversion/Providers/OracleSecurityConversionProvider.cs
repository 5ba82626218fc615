/*
 * Oracle version of the security field conversion, with its own item selection query and Guid
 * reading. Oracle stores empty strings as NULL, so the non-empty test becomes IS NOT NULL, and
 * ItemId values come back in raw form.
 */
namespace Sitecore.V6DBConversion.Providers
{
  using System;
  using Data.DataProviders.Sql;
  using Data.Oracle;

  public class OracleSecurityConversionProvider : SecurityConversionProviderBase
  {
    public OracleSecurityConversionProvider(SqlDataApi sitecoreDataApi, DatabaseConversionProvider provider)
      : base(sitecoreDataApi, provider)
    {
    }

    protected override string SelectItemsQuery
    {
      get
      {
        // TO_CHAR turns Value into text before both tests, so the same query serves the non-empty
        // Security check and the '0' InheritSecurity check.
        return @"SELECT DISTINCT {0}ItemId{1}
                                 FROM {0}_table_{1}
                                 WHERE ({0}FieldId{1} = {2}SecurityField{3} AND TO_CHAR({0}Value{1}) IS NOT NULL)
                                    OR ({0}FieldId{1} = {2}InheritSecurityField{3} AND TO_CHAR({0}Value{1}) = '0')";
      }
    }

    protected override Guid ToGuid(object value)
    {
      if (value != null)
      {
        // The raw string form that Oracle returns is turned into a Guid by OracleDataApi; a null
        // value gives Guid.Empty.
        return OracleDataApi.RawStringToGuid(value.ToString());
      }

      return Guid.Empty;
    }
  }
}
