// Stand-in for the CMS host's Sitecore.Data.Version: a version number of an item.
using System;

namespace Sitecore.Data
{
  public class Version
  {
    private Version(int number)
    {
      Number = number;
    }

    public static readonly Version First = new Version(1);
    // Stands for an item's latest version where one is asked for.
    public static readonly Version Latest = new Version(0);

    public int Number { get; }

    // Database cells come as a number or text.
    public static Version Parse(object value)
    {
      return new Version(Convert.ToInt32(value));
    }

    public override bool Equals(object obj)
    {
      Version other = obj as Version;
      return other != null && other.Number == Number;
    }

    public override int GetHashCode()
    {
      return Number;
    }

    public override string ToString()
    {
      return Number.ToString();
    }
  }
}
