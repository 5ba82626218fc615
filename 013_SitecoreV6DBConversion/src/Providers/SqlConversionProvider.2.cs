using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Reflection;

using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Diagnostics;

namespace Sitecore.V6DBConversion.Providers
{
  public abstract class SqlConversionProvider : DatabaseConversionProvider
  {
    protected SqlDataApi _api;
    public override void Initialize(DataProvider dataProvider)
    {
      Assert.ArgumentNotNull(dataProvider, "dataProvider");
      Assert.ArgumentCondition(dataProvider is SqlDataProvider, "dataProvider", "Data provider should inherits SqlDataProvider");
      _api = GetApi((SqlDataProvider)dataProvider);
      SqlSecurityFieldConversionProvider securityFieldProvider = new SqlSecurityFieldConversionProvider(_api);
      AddAspect<ISecurityFieldConversionProvider>(securityFieldProvider);
    }
    protected SqlDataApi GetApi(SqlDataProvider provider)
    {
      FieldInfo fieldInfo = typeof(SqlDataProvider).GetField("_api", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
      return fieldInfo.GetValue(provider) as SqlDataApi;
    }

    public class SqlSecurityFieldConversionProvider : ISecurityFieldConversionProvider
    {
      private SqlDataApi _dataApi;
      public SqlSecurityFieldConversionProvider(SqlDataApi dataApi)
      {
        _dataApi = dataApi;
      }
      #region ISecurityFieldConversionProvider Members

      public int ConvertSecurityField(ConvertSecurityFieldDelegate func)
      {
        int result = 0;
        string[] sourceTables = new string[] { "SharedFields", "ArchivedFields" };
        string getItemIdSql = "SELECT DISTINCT {0}ItemId{1}\r\n" +
                                 " FROM {0}_table_{1}\r\n" +
                                 " WHERE ({0}FieldID{1} = {2}SecurityField{3} AND {0}Value{1} != '')\r\n" +
                                 "    OR ({0}FieldID{1} = {2}InheritSecurityField{3} AND {0}Value{1} = '0')";
        string getValueSql = "SELECT {0}Value{1} \r\n" +
                                   " FROM {0}_table_{1}\r\n" +
                                   " WHERE {0}ItemId{1} = {2}ItemId{3}\r\n" +
                                   "      AND {0}FieldId{1} = {2}FieldId{3}";
        string updateValueSql = "UPDATE {0}_table_{1}\r\n" +
                                   " SET {0}Value{1} = {2}Value{3}\r\n" +
                                   " WHERE {0}ItemId{1} = {2}ItemId{3}\r\n" +
                                   "      AND {0}FieldId{1} = {2}FieldId{3}";
        foreach (string tableName in sourceTables)
        {
          bool isArchiveTable = tableName.StartsWith("Archive");
          List<Guid> ids = new List<Guid>();
          string getItemIdCurrSql = getItemIdSql.Replace("_table_", tableName);
          string getValueCurrSql = getValueSql.Replace("_table_", tableName);
          string updateValueCurrSql = updateValueSql.Replace("_table_", tableName);
          using (DataProviderReader reader = _dataApi.CreateReader(getItemIdCurrSql,
                  "SecurityField", FieldIDs.Security,
                  "InheritSecurityField", FieldIDs.InheritSecurity))
          {
            while (reader.Read())
            {
              ids.Add(reader.InnerReader.GetGuid(0));
            }
          }
          foreach (Guid id in ids)
          {
            string security = string.Empty;
            bool inheritSecurity = true;
            bool explicityDefined = false;
            using (DataProviderReader reader = _dataApi.CreateReader(getValueCurrSql,
                    "ItemId", id,
                    "FieldId", FieldIDs.Security))
            {
              if (reader.Read())
              {
                security = reader.InnerReader.GetString(0);
                explicityDefined = true;
              }
            }
            bool inheritSecurityDefined = false;
            using (DataProviderReader reader = _dataApi.CreateReader(getValueCurrSql,
                    "ItemId", id,
                    "FieldId", FieldIDs.InheritSecurity))
            {
              if (reader.Read())
              {
                inheritSecurity = reader.InnerReader.GetString(0).Trim() != "0";
                inheritSecurityDefined = true;
              }
            }
            string newSecurity = func(security, !inheritSecurity, id, isArchiveTable);
            if (newSecurity != security)
            {
              result += 1;
              if (explicityDefined)
              {
                _dataApi.Execute(updateValueCurrSql,
                       "ItemId", id,
                       "FieldId", FieldIDs.Security,
                       "Value", newSecurity);
              }
              else
              {
                if (!isArchiveTable)
                {
                  string insertShareCurrSql = "INSERT INTO {0}SharedFields{1} ({0}Id{1}, {0}ItemId{1}, {0}FieldId{1}, {0}Value{1}, {0}Created{1}, {0}Updated{1})\r\n" +
                        " VALUES ({2}Id{3}, {2}ItemId{3}, {2}FieldId{3}, {2}Value{3}, {2}Created{3}, {2}Updated{3})";
                  _dataApi.Execute(insertShareCurrSql,
                         "Id", Guid.NewGuid(),
                         "ItemId", id,
                         "FieldId", FieldIDs.Security,
                         "Value", newSecurity,
                         "Created", DateTime.Now,
                         "Updated", DateTime.Now);
                }
                else
                {
                  string getArchiveIdSql = "SELECT {0}ArchivalId{1} \r\n" +
                                         " FROM {0}ArchivedFields{1}\r\n" +
                                         " WHERE {0}ItemId{1} = {2}ItemId{3}\r\n" +
                                         "     AND {0}FieldId{1} = {2}FieldId{3}";
                  Guid archiveId = Guid.Empty;
                  using (DataProviderReader reader = _dataApi.CreateReader(getArchiveIdSql,
                          "ItemId", id,
                        "FieldId", FieldIDs.InheritSecurity))
                  {
                    if (reader.Read())
                    {
                      archiveId = reader.InnerReader.GetGuid(0);
                    }
                    else
                    {
                      throw new Exception("Collision while working with archive");
                    }
                  }
                  string insertArchiveCurrSql = "INSERT INTO {0}ArchivedFields{1} \r\n" +
                        " ({0}RowId{1}, {0}ArchivalId{1}, {0}SharingType{1}, {0}ItemId{1}, {0}Language{1}, {0}Version{1}, {0}FieldId{1}, {0}Value{1}, {0}Created{1}, {0}Updated{1})\r\n" +
                        " VALUES ({2}RowId{3}, {2}ArchivalId{3}, {2}SharingType{3}, {2}ItemId{3}, {2}Language{3}, {2}Version{3}, {2}FieldId{3}, {2}Value{3}, {2}Created{3}, {2}Updated{3})";
                  _dataApi.Execute(insertArchiveCurrSql,
                         "RowId", Guid.NewGuid(),
                         "ArchivalId", archiveId,
                         "SharingType", "shared",
                         "ItemId", id,
                         "Language", string.Empty,
                         "Version", "0",
                         "FieldId", FieldIDs.Security,
                         "Value", newSecurity,
                         "Created", DateTime.Now,
                         "Updated", DateTime.Now);
                }
              }
              if (inheritSecurityDefined)
              {
                _dataApi.Execute(updateValueCurrSql,
                       "ItemId", id,
                       "FieldId", FieldIDs.InheritSecurity,
                       "Value", string.Empty);
              }
            }
          }
        }
        return result;
      }

      #endregion
    }

  }
}
