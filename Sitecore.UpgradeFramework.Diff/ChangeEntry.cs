using System;

namespace Sitecore.UpgradeFramework.Diff
{
  /// <summary>
  /// One changed value: a property of an item, or "fieldvalue" of a field.
  /// </summary>
  [Serializable]
  public class ChangeEntry
  {
    private string name;
    private string oldValue;
    private string newValue;

    public ChangeEntry(string name, string oldValue, string newValue)
    {
      this.name = name;
      this.oldValue = oldValue;
      this.newValue = newValue;
    }

    public string Name
    {
      get { return this.name; }
    }

    public string OldValue
    {
      get { return this.oldValue; }
    }

    public string NewValue
    {
      get { return this.newValue; }
    }
  }
}
