// Stand-in for the CMS host's Sitecore.Security.Accounts.Account: a user or role, by its name.
namespace Sitecore.Security.Accounts
{
  public abstract class Account
  {
    public abstract string Name { get; }
  }
}
