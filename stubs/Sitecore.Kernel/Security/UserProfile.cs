// Stand-in for the CMS host's Sitecore.Security.UserProfile: a user's profile values.
using System;
using System.Collections.Generic;

namespace Sitecore.Security
{
  public class UserProfile
  {
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public string this[string name]
    {
      set { values[name] = value; }
    }

    public object SerializedData { get; set; }

    public string LegacyPassword { get; set; }

    public bool IsAdministrator { get; set; }

    public string ClientLanguage { get; set; }

    public string ContentLanguage { get; set; }

    public string FullName { get; set; }

    public string Portrait { get; set; }

    public string RegionalIsoCode { get; set; }

    public string StartUrl { get; set; }

    public string Email { get; set; }

    public string ProfileItemId { get; set; }

    public void Initialize(string userName, bool isAuthenticated)
    {
      throw new NotImplementedException("User profiles are not in the stand-in yet.");
    }

    public void Save()
    {
      throw new NotImplementedException("User profiles are not in the stand-in yet.");
    }
  }
}
