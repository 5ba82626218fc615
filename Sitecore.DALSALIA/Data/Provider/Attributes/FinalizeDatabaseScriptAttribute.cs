namespace Sitecore.DALSALIA.Data.Provider.Attributes {
	using System;

	/// <summary>
	/// Indicates the database provider has a script to finalize the database creation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public class FinalizeDatabaseScriptAttribute : DatabaseScriptAttributeBase {
		public FinalizeDatabaseScriptAttribute(string script, params string[] tags)
			: base(script, tags) {
			this.DatabaseType = DatabaseType.All;
		}

		/// <summary>
		/// Gets or sets the type of the database.
		/// </summary>
		/// <value>The type of the database.</value>
		public DatabaseType DatabaseType { get; set; }

		public override bool Applies(IDbProvider provider) {
			return this.DatabaseType == DatabaseType.All || (provider.DatabaseType & this.DatabaseType) > 0;
		}
	}
}
