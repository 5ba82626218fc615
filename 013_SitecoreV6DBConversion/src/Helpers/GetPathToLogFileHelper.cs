// Declared so the pages build; the update-package step's log links are issue 17's work.
namespace Sitecore.V6DBConversion.Helpers
{
  using System;

  public class GetPathToLogFileHelper
  {
    public static string LocalLogFilePath(string path)
    {
      throw new NotImplementedException("The update package step is not written yet.");
    }
  }
}
