// Stand-in for the CMS host's Sitecore.Install.Framework.IProcessor: processes an object within an installation run.
namespace Sitecore.Install.Framework
{
  public interface IProcessor<T>
  {
    void Process(T entry, IProcessingContext context);
  }
}
