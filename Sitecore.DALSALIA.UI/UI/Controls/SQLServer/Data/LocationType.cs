/*
 * Gives the location as a database or as a file.
 */
using System;

namespace Sitecore.DALSALIA.UI.Controls.SQLServer.Data
{
    [Serializable]
    public enum LocationType
    {
        Database,
        File
    }
}
