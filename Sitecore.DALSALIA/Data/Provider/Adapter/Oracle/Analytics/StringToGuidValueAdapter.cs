/*
 * Keeps the MySQL adapter's test for when to convert and builds the Guid from the value's text the
 * same way.
 */
using System;
using Sitecore.DALSALIA.Data.Provider.Adapter.MySQL;

namespace Sitecore.DALSALIA.Data.Provider.Adapter.Oracle.Analytics {
    public class StringToGuidValueAdapter : MySQL.StringToGuidValueAdapter {
        public override Field Convert(Field field) {
            return new Field(field.Column.Name, typeof(Guid), new Guid(field.Value.ToString()));
        }
    }
}
