// Stand-in for the CMS host's Sitecore.Install.Framework.SortingKey: where an entry comes in the installation order:
// by its key's prefix, then by path.
using System;

namespace Sitecore.Install.Framework
{
  public class SortingKey : IComparable<SortingKey>
  {
    public SortingKey(string prefix, string path)
    {
      Prefix = prefix;
      Path = path;
    }

    public string Prefix { get; }

    public string Path { get; }

    public int CompareTo(SortingKey other)
    {
      int result = string.CompareOrdinal(Prefix, other.Prefix);
      return result != 0 ? result : ComparePaths(this, other);
    }

    protected virtual int ComparePaths(SortingKey left, SortingKey right)
    {
      return string.Compare(left.Path, right.Path, StringComparison.OrdinalIgnoreCase);
    }
  }
}
