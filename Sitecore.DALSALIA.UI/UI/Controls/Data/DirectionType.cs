/*
 * Marks whether connection settings describe the source or the target.
 */
using System;

namespace Sitecore.DALSALIA.UI.Controls.Data
{
	[Serializable]
	public enum DirectionType
	{
        SOURCE,
        TARGET
    }

}
