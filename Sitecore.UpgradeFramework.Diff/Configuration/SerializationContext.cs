/*
 * Key/value bag carried through one serialization or load pass; the shown commands read
 * filesRootPath from it and pass item identity to nested commands. Keys use the default
 * case-sensitive comparer.
 */
using System.Collections.Generic;

namespace Sitecore.UpgradeFramework.Diff.Configuration
{
	public class SerializationContext
	{
		protected Dictionary<string, object> data;

		public SerializationContext()
		{
			this.data = new Dictionary<string, object>();
		}

		public IDictionary<string, object> Data
		{
			get { return this.data; }
		}

	}
}
