using System.Configuration;
using System.Xml;

namespace Sitecore.UpgradeFramework.Diff.Configuration
{
	/// <summary>
	/// Handler of the sitecorediff config section: keeps the section's node for Factory.
	/// </summary>
	public class ConfigReader : IConfigurationSectionHandler
	{
		private XmlNode configNode;

		public object Create(object parent, object configContext, XmlNode section)
		{
			this.configNode = section;
			return this;
		}

		public XmlNode GetConfigNode()
		{
			return this.configNode;
		}
	}
}
