// Stand-in for the CMS host's Sitecore.Xml.XmlUtil: XML helpers.
using System.Xml;

namespace Sitecore.Xml
{
  public static class XmlUtil
  {
    public static XmlDocument LoadXml(string xml)
    {
      XmlDocument document = new XmlDocument();
      document.LoadXml(xml);
      return document;
    }

    public static void SetAttribute(string name, string value, XmlNode node)
    {
      XmlAttribute attribute = node.Attributes[name] ?? node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
      attribute.Value = value;
    }
  }
}
