// Hands out one tree's data items in the order both trees are walked in (DataItem.CompareTo), skipping those the path
// filters exclude: the .item files of a serialized item tree, or the folders and files of a file tree.
using System.Collections.Generic;
using System.IO;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Filters;
using Sitecore.UpgradeFramework.Diff.Interfaces;

public class TreeIterator : BaseDataIterator
{
  private readonly List<IDataItem> items = new List<IDataItem>();
  private int next;

  public TreeIterator(string root, bool content, IList<Filter> filters)
    : base(filters)
  {
    root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
    foreach (string path in Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories))
    {
      string folder = Path.GetDirectoryName(path).Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);
      string name = Path.GetFileName(path);
      if (!content)
      {
        items.Add(Directory.Exists(path) ? new FolderDataItem(root, folder, name) : new FileSystemDataItem(root, folder, name));
      }
      else if (name.EndsWith(".item"))
      {
        items.Add(new ContentDataItem(root, folder, name));
      }
    }
    items.Sort();
  }

  public override IDataItem Next()
  {
    while (next < items.Count)
    {
      IDataItem item = items[next++];
      if (IsAllowed(item))
      {
        return item;
      }
    }
    return null;
  }
}
