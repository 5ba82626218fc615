// Stand-in for the CMS host's Sitecore.Reflection.IFactory: a named factory that config objects may come from.
namespace Sitecore.Reflection
{
  public interface IFactory
  {
    object GetObject(string identifier);
  }
}
