/*
 * Matches a data item's path against a configured pattern, answering Positive on a match and
 * NotApplicable otherwise. Regex patterns are applied to the raw item path. Plain patterns are
 * lowercased, use the platform separator, and lose any leading separator. Item filters look for
 * the pattern anywhere in the item path. Other filters require the path to start with root plus
 * pattern, and a trailing "*" widens the match to everything under the pattern's last folder.
 */
using System;
using System.Text.RegularExpressions;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Filters
{
	public abstract class Filter
	{
		#region Fields
		protected string rootPath;
		protected string path;
		protected bool useRegex;
		protected FilterType filterType;
		// Paths are matched with the separator of the system the files were read on.
		protected static readonly string separator = System.IO.Path.DirectorySeparatorChar.ToString();
		#endregion

		#region Constructors
		public Filter(string rootPath, string path, FilterType type, bool useRegex)
		{
			this.filterType = type;
			this.rootPath = ProcessRootPath(rootPath);

			this.path = path;

			if (!useRegex)
			{
				// On Windows, "/Bin/Debug" becomes "bin\debug" before the leading separator is
				// stripped; regex patterns are kept exactly as given.
				this.path = this.path.Trim().ToLower().Replace("/", separator).Replace(@"\", separator);

				if (this.path.StartsWith(separator))
				{
					this.path = this.path.Substring(1, this.path.Length - 1);
				}
			}

			this.useRegex = useRegex;
		}
		#endregion

		#region Properties
		public FilterType FilterType
		{
			get { return this.filterType; }
		}

		public string Path
		{
			get 
			{
				return this.path; 
			}
		}
		#endregion

		#region Virtual Methods
		public virtual Tristate ProcessDataItem(IDataItem dataItem)
		{
			if (this.useRegex)
			{
				// Regex matching is case-sensitive and unanchored, against the untrimmed item
				// path.
				if (!Regex.IsMatch(dataItem.ItemPath, this.path))
				{
					return Tristate.NotApplicable;
				}
				else
				{
					return Tristate.Positive;
				}
			}
			else
			{
				if (this.GetPath().EndsWith(@"*"))
				{
					string tempPath = this.GetPath();

					if (tempPath.IndexOf(separator) < 0)
					{
						return Tristate.Positive;
					}

					// With root "c:\site\" and path "bin\*", the prefix is "c:\site\bin\". The
					// item path gets a separator appended first, so "C:\Site\Bin" itself matches
					// as well as everything below it.
					string pathToCompare = tempPath.Substring(0, tempPath.LastIndexOf(separator) + 1);

					if (this.filterType != FilterType.Item)
					{
						if ((dataItem.ItemPath.Trim().ToLower() + separator).StartsWith(pathToCompare))
						{
							return Tristate.Positive;
						}
					}
					else
					{
						// Item filters accept the prefix, root included, anywhere in the item path
						// rather than only at its start.
						if (dataItem.ItemPath.Trim().ToLower().Contains(pathToCompare))
							return Tristate.Positive;
					}
				}
				else
				{
					if (this.FilterType == FilterType.Item)
					{
						// Without a wildcard, Item filters ignore the root: the path "home"
						// matches "/sitecore/content/Home/News".
						if (!dataItem.ItemPath.Trim().ToLower().Contains(this.path))
							return Tristate.NotApplicable;

						return Tristate.Positive;
					}
					else
					{

						// Other filter types need the lowercased item path to start with root plus
						// pattern, so "c:\site\bin" also matches "c:\site\binaries".
						if (!dataItem.ItemPath.Trim().ToLower().StartsWith(this.GetPath()))
						{
							return Tristate.NotApplicable;
						}
						else
						{
							return Tristate.Positive;
						}
					}
				}
			}

			// Reached only when a wildcard pattern found no match.
			return Tristate.NotApplicable;
		}


		/// <summary>
		/// Update Root Path onto new Root Path
		/// </summary>
		public virtual void UpdateRootPath(string root)
		{
			this.rootPath = ProcessRootPath(root);
		}
		#endregion

		#region Protected Functions
		/// <summary>
		/// "C:\Site " becomes "c:\site\"; this normalization is why GetPath can simply concatenate
		/// root and pattern.
		/// </summary>
		protected virtual string ProcessRootPath(string newRootPath)
		{
			string pRootPath = newRootPath.Trim().ToLower();

			if (!pRootPath.EndsWith(separator))
			{
				pRootPath += separator;
			}

			return pRootPath;
		}

		protected virtual string GetPath()
		{
			return this.rootPath + this.path;
		}
		#endregion
	}
}
