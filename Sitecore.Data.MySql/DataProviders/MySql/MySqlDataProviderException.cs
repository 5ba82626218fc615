/*
 * Signals MySQL data provider failures as an ApplicationException, with a fixed message when the
 * caller gives none.
 */
using System;


namespace Sitecore.Data.DataProviders.MySql
{
	public class MySqlDataProviderException : ApplicationException
	{

		public MySqlDataProviderException() : base("MySql Provider: MySQL exception was thrown.")
		{
		}

		public MySqlDataProviderException(string message) : base(message)
		{
		}

		/// <summary>
		/// The cause stays reachable through InnerException.
		/// </summary>
		public MySqlDataProviderException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
