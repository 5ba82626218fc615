// Stand-in for the CMS host's Sitecore.Collections.VersionUriList: the versions of an item.
using System.Collections.Generic;
using Sitecore.Data;
using Sitecore.Globalization;

namespace Sitecore.Collections
{
  public class VersionUriList : List<VersionUri>
  {
    public void Add(Language language, Version version)
    {
      Add(new VersionUri(language, version));
    }
  }
}
