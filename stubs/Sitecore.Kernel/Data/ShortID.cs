// Stand-in for the CMS host's Sitecore.Data.ShortID: an ID written as 32 hex digits.
using System;

namespace Sitecore.Data
{
  public class ShortID
  {
    private readonly ID id;

    public ShortID(ID id)
    {
      this.id = id;
    }

    public static bool IsShortID(string value)
    {
      Guid guid;
      return value != null && value.Length == 32 && Guid.TryParseExact(value, "N", out guid);
    }

    public override string ToString()
    {
      return id.Guid.ToString("N").ToUpperInvariant();
    }
  }
}
