// Stand-in for the CMS host's Sitecore.Data.Items.ItemPath: an item's path, "/" and the names from its root item down.
namespace Sitecore.Data.Items
{
  public class ItemPath
  {
    private readonly Item item;

    internal ItemPath(Item item)
    {
      this.item = item;
    }

    public string FullPath
    {
      get
      {
        string path = string.Empty;
        for (Item step = item; step != null; step = step.Parent)
        {
          path = "/" + step.Name + path;
        }
        return path;
      }
    }

    // The same as FullPath here.
    public string Path
    {
      get { return FullPath; }
    }
  }
}
