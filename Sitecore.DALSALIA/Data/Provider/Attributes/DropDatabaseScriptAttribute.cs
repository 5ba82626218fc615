/*
 * Attaches a drop-database script with its tags to a provider class or interface; several may be
 * stacked on one type, and each decides for itself whether it applies.
 */
namespace Sitecore.DALSALIA.Data.Provider.Attributes {
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple=true)]
    public class DropDatabaseScriptAttribute : DatabaseScriptAttributeBase {
        public DropDatabaseScriptAttribute(string script, params string[] tags) : base(script, tags) {
            this.DatabaseType = DatabaseType.All;
        }

        public DatabaseType DatabaseType { get; set; }

        public override bool Applies(IDbProvider provider) {
            // The test is bitwise on DatabaseType flags: All matches every provider, and any other
            // value matches a provider whose flags share at least one bit with it.
            return this.DatabaseType == DatabaseType.All || ((provider.DatabaseType & this.DatabaseType) > 0);
        }
    }
}
