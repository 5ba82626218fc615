// Stand-in for the CMS host's Sitecore.Links.LinkDatabase.
using System;
using Sitecore.Data;

namespace Sitecore.Links
{
  public class LinkDatabase
  {
    public void Rebuild(Database database)
    {
      throw new NotImplementedException("The link database is not in the stand-in yet.");
    }
  }
}
