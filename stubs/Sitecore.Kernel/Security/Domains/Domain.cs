// Stand-in for the CMS host's Sitecore.Security.Domains.Domain: a security domain; its accounts are named "domain\\name".
using System;

namespace Sitecore.Security.Domains
{
  public class Domain
  {
    internal Domain(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public static Domain Current
    {
      get { return Context.Domain; }
    }

    public string GetFullName(string name)
    {
      return Name + "\\" + name;
    }

    public bool IsEveryoneRole(string roleName)
    {
      return string.Equals(roleName, GetFullName("Everyone"), StringComparison.OrdinalIgnoreCase);
    }
  }
}
