/*
 * Writes an object to XML and loads it back, each step receiving a SerializationContext.
 */
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;

namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
  public interface ISerializable
  {
    void Serialize(XmlWriter writer, SerializationContext context);

    void Load(XmlReader reader, SerializationContext context);
  }
}
