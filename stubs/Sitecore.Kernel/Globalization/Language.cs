// Stand-in for the CMS host's Sitecore.Globalization.Language: a content language, known by its name.
using System;

namespace Sitecore.Globalization
{
  public class Language
  {
    public static readonly Language Any = new Language("*");

    private readonly string name;

    private Language(string name)
    {
      this.name = name;
    }

    // Database cells come as text.
    public static Language Parse(object value)
    {
      return new Language(Convert.ToString(value));
    }

    public override bool Equals(object obj)
    {
      Language other = obj as Language;
      return other != null && string.Equals(other.name, name, StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
    {
      return name.ToLowerInvariant().GetHashCode();
    }

    public override string ToString()
    {
      return name;
    }
  }
}
