using System.Collections.Generic;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Provider;
namespace Sitecore.DALSALIA.UI.Data.Form
{

	public class ProviderArgs
	{
		#region Predefined

		public ProviderArgs(string connectionString, DataSource provider, bool deleteIfExist)
			: this(connectionString, provider, new Dictionary<string, string>(), deleteIfExist)
		{

		}
		public ProviderArgs(string connectionString, DataSource provider, IDictionary<string, string> parameters, bool deleteIfExist)
		{

			this.ConnectionString = connectionString;
			this.Parameters = parameters;
			this.Provider = provider;
			this.DeleteIfExist = deleteIfExist;

		}

		#endregion
		#region Methods
		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString { get; private set; }

		/// <summary>
		/// Gets a value indicating whether [delete if exist].
		/// </summary>
		/// <value><c>true</c> if [delete if exist]; otherwise, <c>false</c>.</value>
		public bool DeleteIfExist { get; private set; }

		/// <summary>
		/// Gets the parameters.
		/// </summary>
		/// <value>The parameters.</value>
		public IDictionary<string, string> Parameters { get; private set; }

		/// <summary>
		/// Gets the provider.
		/// </summary>
		/// <value>The provider.</value>
		public DataSource Provider
		{
			get;
			private set;
		}
		#endregion
	}
}
