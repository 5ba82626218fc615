/*
 * Replaces DateTime field values earlier than the SQL Server datetime minimum with that minimum:
 * IsCanBeProcessed selects such fields and Convert returns a new field on the same column.
 */
using System;
using System.Data.SqlTypes;
using Sitecore.DALSALIA.Data.Provider.Adapter;
using Sitecore.DALSALIA.Data.Provider;

namespace Sitecore.Data.Provider.Adapter.SQLServer.DateTime
{
    public class DateTimeMinValueAdapter:BaseAdapter
    {
        public override Sitecore.DALSALIA.Data.Provider.Field Convert(Sitecore.DALSALIA.Data.Provider.Field field)
        {
            return new Sitecore.DALSALIA.Data.Provider.Field(field.Column, System.Data.SqlTypes.SqlDateTime.MinValue);
        }

        public override bool IsCanBeProcessed(Sitecore.DALSALIA.Data.Provider.Field field, string tableName)
        {
            // A null or non-DateTime value fails this test, and only values strictly before the
            // minimum are converted.
            if (field.Value is System.DateTime)
            {
                return System.Data.SqlTypes.SqlDateTime.MinValue.Value > (System.DateTime)field.Value;
            }
            return false;
        }
    }
}
