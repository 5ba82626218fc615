namespace Sitecore.UpgradeFramework.Diff.Filters
{
	/// <summary>
	/// Item filters apply to content items, File filters to files and folders.
	/// </summary>
	public enum FilterType
	{
		File,
		Item
	}
}
