// Stand-in for the CMS host's Sitecore.Security.AccessControl.AccessRuleCollection.
using System;
using System.Collections.Generic;

namespace Sitecore.Security.AccessControl
{
  public class AccessRuleCollection : List<AccessRule>
  {
    public static AccessRuleCollection FromString(string value)
    {
      throw new NotImplementedException("Access rules are not in the stand-in yet.");
    }
  }
}
