/*
 * Holds the names of database scripts as string constants, each equal to its own identifier, so
 * callers can refer to a script by a checked name instead of a loose literal.
 */
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Providers;

namespace Sitecore.V6DBConversion.Providers
{
	public class Scripts
	{
		public const string IDEnumerator = "IDEnumerator";

		public const string ReadBlob = "ReadBlob";

		public const string SetFieldValue = "SetFieldValue";

		public const string IsOldDatabase = "IsOldDatabase";

		public const string GetBlobValues = "GetBlobValues";

		public const string DeleteTables = "DeleteTables";

		public const string ConvertProxyDefinitions = "ConvertProxyDefinitions";

		public const string ConvertTables = "ConvertTables";
	}
}
