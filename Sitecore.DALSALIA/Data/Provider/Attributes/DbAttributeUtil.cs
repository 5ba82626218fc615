namespace Sitecore.DALSALIA.Data.Provider.Attributes {
    public class DbAttributeUtil {
        /// <summary>
        /// Gets the create database script attribute.
        /// </summary>
        /// <param name="provider">A databae provider.</param>
        public static CreateDatabaseScriptAttribute GetCreateDatabaseAttribute(IDbProvider provider) {
            var atts = provider.GetType().GetCustomAttributes(typeof(CreateDatabaseScriptAttribute), true);

            return atts.Length > 0 ? atts[0] as CreateDatabaseScriptAttribute : null;
        }

        /// <summary>
        /// Gets the drop database script attribute.
        /// </summary>
        /// <param name="provider">A database provider.</param>
        public static DropDatabaseScriptAttribute GetDropDatabaseAttribute(IDbProvider provider) {
            var atts = provider.GetType().GetCustomAttributes(typeof(DropDatabaseScriptAttribute), true);

            return atts.Length > 0 ? atts[0] as DropDatabaseScriptAttribute : null;
        }

		/// <summary>
		/// Gets the finalize database script attribute.
		/// </summary>
		/// <param name="provider">A database provider.</param>
		public static FinalizeDatabaseScriptAttribute GetFinalizeDatabaseAttribute(IDbProvider provider) {
			var atts = provider.GetType().GetCustomAttributes(typeof(FinalizeDatabaseScriptAttribute), true);

			return atts.Length > 0 ? atts[0] as FinalizeDatabaseScriptAttribute : null;
		}
    }
}
