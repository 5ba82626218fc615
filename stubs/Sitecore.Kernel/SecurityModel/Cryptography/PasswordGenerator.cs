// Stand-in for the CMS host's Sitecore.SecurityModel.Cryptography.PasswordGenerator: a new random password.
using System;

namespace Sitecore.SecurityModel.Cryptography
{
  public class PasswordGenerator
  {
    public string Generate()
    {
      return Guid.NewGuid().ToString("N").Substring(0, 12);
    }
  }
}
