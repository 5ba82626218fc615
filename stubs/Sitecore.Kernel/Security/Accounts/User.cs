// Stand-in for the CMS host's Sitecore.Security.Accounts.User: a user, named with its domain.
namespace Sitecore.Security.Accounts
{
  public class User : Account
  {
    private readonly string name;

    private User(string name)
    {
      this.name = name;
    }

    public override string Name
    {
      get { return name; }
    }

    public UserProfile Profile { get; } = new UserProfile();

    public static bool Exists(string userName)
    {
      return AccountStore.Exists("aspnet_Users", "LoweredUserName", userName);
    }

    public static User FromName(string userName, bool isAuthenticated)
    {
      return new User(userName);
    }
  }
}
