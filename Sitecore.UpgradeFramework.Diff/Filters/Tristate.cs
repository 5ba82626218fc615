namespace Sitecore.UpgradeFramework.Diff.Filters
{
	/// <summary>
	/// A filter's answer for one data item: Positive keeps it, Negative drops it, NotApplicable
	/// leaves it to the next filter.
	/// </summary>
	public enum Tristate
	{
		Positive,
		Negative,
		NotApplicable
	}
}
