/*
 * Keeps the constructor's name argument as given, null included, in a field that only Name reads.
 */
namespace Sitecore.UpgradeFramework.Diff
{
  public abstract class BaseDataProcessor : IDataProcessor
  {
    private string name;

    public BaseDataProcessor(string name)
    {
      this.name = name;
    }

    public string Name
    {
      get { return this.name; }
    }
  }
}
