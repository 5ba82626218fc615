using System;

namespace Sitecore.DALSALIA.Data.Provider.Attributes {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class InitDatabaseScriptAttribute : DatabaseScriptAttributeBase {

        public InitDatabaseScriptAttribute(string script, params string[] tags)
            : base(script, tags) {
        }

        /// <summary>
        /// Gets or sets the type of the database.
        /// </summary>
        /// <value>The type of the database.</value>
        public DatabaseType DatabaseType { get; set; }

        public override bool Applies(IDbProvider provider) {
            return (this.DatabaseType & provider.DatabaseType) != 0;
        }
    }
}
