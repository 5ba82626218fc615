// Stand-in for the CMS host's Sitecore.Install.Framework.ISortingKeyProvider: makes the sorting key of an entry key.
namespace Sitecore.Install.Framework
{
  public interface ISortingKeyProvider
  {
    SortingKey GetKey(string key);
  }
}
