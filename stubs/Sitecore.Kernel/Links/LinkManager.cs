// Stand-in for the CMS host's Sitecore.Links.LinkManager.
using System;
using Sitecore.Data.Items;

namespace Sitecore.Links
{
  public static class LinkManager
  {
    public static string GetDynamicUrl(Item item)
    {
      throw new NotImplementedException("Dynamic links are not in the stand-in yet.");
    }
  }
}
