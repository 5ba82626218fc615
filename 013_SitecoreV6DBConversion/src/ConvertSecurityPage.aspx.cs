// Declared so the pages build; the security page and its steps are issue 17's work.
namespace Sitecore.V6DBConversion
{
  using System;
  using Sitecore.V6DBConversion.Processors;
  using Sitecore.V6DBConversion.Web;

  public class ConvertSecurityPage : AdminPage
  {
    public static string TemporaryAccountPrefix
    {
      get { throw new NotImplementedException("The security conversion is not written yet."); }
    }

    public static bool IsAlreadyConverted(string value)
    {
      throw new NotImplementedException("The security conversion is not written yet.");
    }

    public ProcessingResult ConvertAccounts(string databaseName, string domainName, bool domainClearing, bool preserveIds, bool addClientUserRole)
    {
      throw new NotImplementedException("Transferring security accounts is not written yet.");
    }

    public ProcessingResult ConvertSecurityField(string databaseName)
    {
      throw new NotImplementedException("Converting the security field is not written yet.");
    }
  }
}
