/*
 * Negates the base Filter result: a Positive match becomes Negative, a Negative becomes Positive,
 * and NotApplicable stays as it is.
 */
namespace Sitecore.UpgradeFramework.Diff.Filters
{
	public class DenyFilter : Filter
	{
		public DenyFilter(string rootPath, string path, FilterType type, bool useRegex)
			: base(rootPath, path, type, useRegex)
		{
		}

		public override Tristate ProcessDataItem(Interfaces.IDataItem dataItem)
		{
			// The base class does all path matching; only the verdict is flipped here.
			Tristate retVal = base.ProcessDataItem(dataItem);

			switch (retVal)
			{
				case Tristate.Positive:
					return Tristate.Negative;
				case Tristate.Negative:
					return Tristate.Positive;
				default:
					return Tristate.NotApplicable;
			}
		}
	}
}
