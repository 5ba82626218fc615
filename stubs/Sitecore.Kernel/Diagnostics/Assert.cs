// Stand-in for the CMS host's Sitecore.Diagnostics.Assert: checks that throw.
using System;

namespace Sitecore.Diagnostics
{
  public static class Assert
  {
    public static void IsNotNull(object value, string name)
    {
      if (value == null)
      {
        throw new ArgumentNullException(name);
      }
    }
  }
}
