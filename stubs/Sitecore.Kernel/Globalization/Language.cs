// Stand-in for the CMS host's Sitecore.Globalization.Language: a content language, known by its name.
using System;

namespace Sitecore.Globalization
{
  public class Language
  {
    public static readonly Language Any = new Language("*");
    // Stands for all languages where versions are removed.
    public static readonly Language Invariant = new Language(string.Empty);

    private readonly string name;

    private Language(string name)
    {
      this.name = name;
    }

    // The context language: "en" here.
    public static Language Current
    {
      get { return Parse("en"); }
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

    public string Name
    {
      get { return name; }
    }

    public static bool TryParse(string value, out Language language)
    {
      language = string.IsNullOrEmpty(value) ? null : new Language(value);
      return language != null;
    }
  }
}
