// Stand-in for the CMS host's Sitecore.Install.Framework.ISource: hands its entries to a sink.
namespace Sitecore.Install.Framework
{
  public interface ISource<T>
  {
    void Populate(ISink<T> sink);
  }
}
