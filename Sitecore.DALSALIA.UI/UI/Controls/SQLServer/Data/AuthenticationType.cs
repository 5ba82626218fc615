/*
 * Chooses SQL Server credentials or Windows authentication for a connection.
 */
using System;

namespace Sitecore.DALSALIA.UI.Controls.SQLServer.Data
{
	[Serializable]
	public enum AuthenticationType
	{
        SqlServer,
        Windows
    }

}
