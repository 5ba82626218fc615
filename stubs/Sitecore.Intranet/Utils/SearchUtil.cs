// Stand-in for the intranet module's Sitecore.Intranet.Utils.SearchUtil: finds items of the site database; here by
// walking the item tree rather than through a search index.
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Intranet.Settings;

namespace Sitecore.Intranet.Utils
{
  public static class SearchUtil
  {
    // The items below root based on the template.
    public static IList<ItemDefinition> GetDescendants(Item root, ID templateID)
    {
      List<ItemDefinition> found = new List<ItemDefinition>();
      foreach (Item child in root.Children)
      {
        if (child.TemplateID == templateID)
        {
          found.Add(child.InnerData.Definition);
        }
        found.AddRange(GetDescendants(child, templateID));
      }
      return found;
    }

    // The items of the site database with those definitions' IDs, skipping those no longer there.
    public static IEnumerable<Item> GetItems(IList<ItemDefinition> definitions)
    {
      return definitions.Select(definition => IntranetSettings.SiteDatabase.GetItem(definition.ID)).Where(item => item != null);
    }
  }
}
