// Stand-in for the CMS host's Sitecore.Reflection.IInitializable: an object that reads its own config node.
using System.Xml;

namespace Sitecore.Reflection
{
  public interface IInitializable
  {
    void Initialize(XmlNode configNode);

    bool AssignProperties { get; }
  }
}
