// Stand-in for the CMS host's Sitecore.Data.DataProviders.CallContext: passed with every call to a data provider.
namespace Sitecore.Data.DataProviders
{
  public class CallContext
  {
    public CallContext()
    {
    }

    public CallContext(DataManager dataManager, int providerCount)
    {
    }
  }
}
