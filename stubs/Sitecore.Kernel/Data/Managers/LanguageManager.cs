// Stand-in for the CMS host's Sitecore.Data.Managers.LanguageManager: the default language is "en".
using Sitecore.Globalization;

namespace Sitecore.Data.Managers
{
  public static class LanguageManager
  {
    public static Language DefaultLanguage
    {
      get { return Language.Parse("en"); }
    }
  }
}
