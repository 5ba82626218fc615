namespace Sitecore.UpgradeFramework.Diff.Data
{
  /// <summary>
  /// One side of a diff (source, target or a preset), built from its config node by name.
  /// </summary>
  public class DataManager : BaseDataProcessor
  {
    public DataManager(string name)
      : base(name)
    {
    }
  }
}
