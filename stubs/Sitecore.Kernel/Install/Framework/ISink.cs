// Stand-in for the CMS host's Sitecore.Install.Framework.ISink: takes the entries of a package one by one.
namespace Sitecore.Install.Framework
{
  public interface ISink<T>
  {
    void Initialize(IProcessingContext context);

    void Put(T entry);

    void Flush();

    void Finish();
  }
}
