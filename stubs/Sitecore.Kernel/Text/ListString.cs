// Stand-in for the CMS host's Sitecore.Text.ListString: a list of strings written "a|b|c".
using System.Collections.Generic;

namespace Sitecore.Text
{
  public class ListString
  {
    private readonly List<string> items = new List<string>();

    public void Add(string value)
    {
      items.Add(value);
    }

    public override string ToString()
    {
      return string.Join("|", items);
    }
  }
}
