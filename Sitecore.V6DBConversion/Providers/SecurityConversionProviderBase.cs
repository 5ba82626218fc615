/*
 * Rewrites the Security field of items in the SharedFields and ArchivedFields tables through a
 * caller-supplied delegate. For each table it first collects the ids of items that have a
 * non-empty Security value or an InheritSecurity value of '0'. It then reads both fields for each
 * item and passes them to the delegate. When the delegate returns a different string, it updates
 * or inserts the Security row and blanks InheritSecurity. Subclasses can replace the SQL text and
 * the way ids are read for a given database, and the token _table_ in each query is replaced with
 * the table name.
 */
namespace Sitecore.V6DBConversion.Providers
{
  using System;
  using System.Collections.Generic;
  using Data.DataProviders.Sql;
  using StringExtensions;

  public abstract class SecurityConversionProviderBase : ISecurityFieldConversionProvider
  {
    protected SecurityConversionProviderBase(SqlDataApi sitecoreDataApi, DatabaseConversionProvider provider)
    {
      this.sitecoreDataApi = sitecoreDataApi;
      this.provider = provider;
    }

    protected virtual string SetFieldValueQuery
    {
      get
      {
        return @"UPDATE {0}_table_{1}
                  SET {0}Value{1} = {2}Value{3}
                  WHERE {0}ItemId{1} = {2}ItemId{3}
                    AND {0}FieldId{1} = {2}FieldId{3}";
      }
    }

    protected virtual string GetFieldValueQuery
    {
      get
      {
        return @"SELECT {0}Value{1} 
                  FROM {0}_table_{1}
                  WHERE {0}ItemId{1} = {2}ItemId{3}
                    AND {0}FieldId{1} = {2}FieldId{3}";
      }
    }

    protected virtual string SelectItemsQuery
    {
      get
      {
        return @"SELECT DISTINCT {0}ItemId{1}
                  FROM {0}_table_{1}
                  WHERE ({0}FieldId{1} = {2}SecurityField{3} AND {0}Value{1} != '')
                    OR ({0}FieldId{1} = {2}InheritSecurityField{3} AND {0}Value{1} = '0')";
      }
    }

    /// <summary>
    /// Returns how many items got a changed Security value, summed over both tables; reads go
    /// through sitecoreDataApi and writes through the provider.
    /// </summary>
    public int ConvertSecurityField(ConvertSecurityFieldDelegate convertSecurityField)
    {
      var result = 0;

      string[] tables = { "SharedFields", "ArchivedFields" };
      foreach (var table in tables)
      {
        // Only ArchivedFields starts with "Archive", so archive is true for the second pass alone.
        var archive = table.StartsWith("Archive");

        // Ids are buffered into a list and the reader is disposed before any per-item reads or
        // writes run against the same table.
        var items = new List<Guid>();
        var selectitemssql = this.SelectItemsQuery.Replace("_table_", table);

        var getFieldSql = this.GetFieldValueQuery.Replace("_table_", table);
        var setFieldSql = this.SetFieldValueQuery.Replace("_table_", table);

        using (
          var reader = this.sitecoreDataApi.CreateReader(selectitemssql, "SecurityField", FieldIDs.Security,
                                                         "InheritSecurityField", FieldIDs.InheritSecurity))
        {
          while (reader.Read())
          {
            items.Add(this.ToGuid(reader.InnerReader.GetValue(0)));
          }
        }

        foreach (var item in items)
        {
          // Defaults used when a field row is absent: empty security and inheritance on;
          // saveSecurity records whether a Security row exists to update.
          var security = string.Empty;
          var usePermissions = true;
          var saveSecurity = false;
          using (var reader = this.sitecoreDataApi.CreateReader(getFieldSql, "ItemId", item, "FieldId", FieldIDs.Security))
          {
            if (reader.Read())
            {
              security = reader.InnerReader.GetString(0);
              saveSecurity = true;
            }
          }

          var inheritSecurityExists = false;
          using (
            var reader = this.sitecoreDataApi.CreateReader(getFieldSql, "ItemId", item, "FieldId", FieldIDs.InheritSecurity))
          {
            if (reader.Read())
            {
              // Inheritance is off only when the trimmed value is exactly "0"; for example, " 0 "
              // gives false, while "1" or an empty value gives true.
              usePermissions = reader.InnerReader.GetString(0).Trim() != "0";
              inheritSecurityExists = true;
            }
          }

          // The second argument is true when inheritance is switched off, and archive tells the
          // delegate which table the item came from.
          var newSecurity = convertSecurityField(security, !usePermissions, item, archive);
          // Unchanged values cause no writes and are not counted.
          if (newSecurity != security)
          {
            ++result;

            if (saveSecurity)
            {
              this.provider.ExecuteNonQuery(setFieldSql, "Value", newSecurity, "ItemId", item, "FieldId",
                                            FieldIDs.Security);
            }
            else if (!archive)
            {
              // With no Security row in SharedFields, a new row is inserted with a fresh Id and
              // the current local time for both Created and Updated.
              this.provider.ExecuteNonQuery(
                @"INSERT INTO {0}SharedFields{1} ({0}Id{1}, {0}ItemId{1}, {0}FieldId{1}, {0}Value{1}, {0}Created{1}, {0}Updated{1})
                        VALUES ({2}Id{3}, {2}ItemId{3}, {2}FieldId{3}, {2}Value{3}, {2}Created{3}, {2}Updated{3})",
                "Id", Guid.NewGuid(), "ItemId", item, "FieldId", FieldIDs.Security, "Value", newSecurity, "Created", DateTime.Now,
                "Updated", DateTime.Now);
            }
            else
            {
              // An archived row needs the ArchivalId of its entry, taken from the item's
              // InheritSecurity row. If that row is missing, the exception ends the whole
              // conversion.
              Guid archivalId;
              using (var reader =
                this.sitecoreDataApi.CreateReader(
                  @"SELECT {0}ArchivalId{1} 
                                       FROM {0}ArchivedFields{1}
                                       WHERE {0}ItemId{1} = {2}ItemId{3}
                                           AND {0}FieldId{1} = {2}FieldId{3}",
                  "ItemId", item, "FieldId", FieldIDs.InheritSecurity))
              {
                if (reader.Read())
                {
                  archivalId = this.ToGuid(reader.InnerReader.GetValue(0));
                }
                else
                {
                  throw new Exception("Collision while working with archive");
                }
              }

              // The new archived Security row is stored as shared, with an empty language and
              // version "0".
              this.provider.ExecuteNonQuery(
                @"INSERT INTO {0}ArchivedFields{1} 
                  ({0}RowId{1}, {0}ArchivalId{1}, {0}SharingType{1}, {0}ItemId{1}, {0}Language{1}, {0}Version{1}, {0}FieldId{1}, {0}Value{1}, {0}Created{1}, {0}Updated{1})
                  VALUES ({2}RowId{3}, {2}ArchivalId{3}, {2}SharingType{3}, {2}ItemId{3}, {2}Language{3}, {2}Version{3}, {2}FieldId{3}, {2}Value{3}, {2}Created{3}, {2}Updated{3})",
                "RowId", Guid.NewGuid(), "ArchivalId", archivalId, "SharingType", "shared", "ItemId", item, "Language", string.Empty, "Version", "0",
                "FieldId", FieldIDs.Security, "Value", newSecurity, "Created", DateTime.Now, "Updated",
                DateTime.Now);
            }

            // After any change, an existing InheritSecurity value is set to an empty string rather
            // than deleted.
            if (inheritSecurityExists)
            {
              this.provider.ExecuteNonQuery(setFieldSql, "Value", string.Empty, "ItemId", item, "FieldId", FieldIDs.InheritSecurity);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Guid values are returned as they are; anything else is parsed from its string form, and new
    /// Guid throws on a malformed string. Null gives Guid.Empty.
    /// </summary>
    protected virtual Guid ToGuid(object value)
    {
      if (value != null)
      {
        return value is Guid ? (Guid)value : new Guid(value.ToString());
      }

      return Guid.Empty;
    }

    protected SqlDataApi sitecoreDataApi;

    private readonly DatabaseConversionProvider provider;
  }
}
