using System.Configuration;
using System.Xml;

namespace Sitecore.V6DBConversion.Providers
{
  /// <summary>
  /// Handler of the <c>conversiontool</c> config section: keeps the section's node for ProviderFactory to query.
  /// </summary>
  public class ConfigReader : IConfigurationSectionHandler
  {
    private XmlNode section;

    public object Create(object parent, object configContext, XmlNode section)
    {
      this.section = section;
      return this;
    }

    public XmlNode GetConfigNode(string xpath)
    {
      return section.SelectSingleNode(xpath);
    }
  }
}
