// Stand-in for the CMS host's Sitecore.Security.AccessControl.AccessRuleCollection: the access rules of an item, read from
// and written to the access-rule string its __Security field holds (one AccessRule after another).
using System;
using System.Collections.Generic;
using Sitecore.Security.Accounts;

namespace Sitecore.Security.AccessControl
{
  public class AccessRuleCollection : List<AccessRule>
  {
    public static AccessRuleCollection FromString(string value)
    {
      AccessRuleCollection rules = new AccessRuleCollection();
      string[] parts = value.Split('|');
      AccessRule rule = null;
      for (int i = 0; i < parts.Length; i++)
      {
        if ((parts[i] == "au" || parts[i] == "ar") && i + 1 < parts.Length)
        {
          string name = parts[i + 1];
          rule = new AccessRule { Account = parts[i] == "au" ? (Account)User.FromName(name, true) : new Role(name), Permissions = string.Empty };
          rules.Add(rule);
          i++;
        }
        else if (parts[i].Length > 0)
        {
          if (rule == null)
          {
            throw new FormatException("An access rule string starts with its account: " + value);
          }
          rule.Permissions += parts[i] + "|";
        }
      }
      return rules;
    }

    public override string ToString()
    {
      return string.Concat(ConvertAll(rule => rule.ToString()));
    }
  }
}
