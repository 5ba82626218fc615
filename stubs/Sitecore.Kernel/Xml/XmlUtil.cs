// Stand-in for the CMS host's Sitecore.Xml.XmlUtil: attribute reads on config nodes.
using System.Xml;

namespace Sitecore.Xml
{
  public static class XmlUtil
  {
    // The attribute's value, or "" when the node has none.
    public static string GetAttribute(string name, XmlNode node)
    {
      XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
      return attribute == null ? string.Empty : attribute.Value;
    }

    public static bool HasAttribute(string name, XmlNode node)
    {
      return node.Attributes != null && node.Attributes[name] != null;
    }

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
