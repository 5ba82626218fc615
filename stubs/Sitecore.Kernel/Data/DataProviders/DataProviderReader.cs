// Stand-in for the CMS host's Sitecore.Data.DataProviders.DataProviderReader: the rows a SQL data provider reads; disposing
// it closes its connection.
using System;
using System.Data;

namespace Sitecore.Data.DataProviders
{
  public class DataProviderReader : IDisposable
  {
    public DataProviderReader(IDataReader reader)
    {
      InnerReader = reader;
    }

    public IDataReader InnerReader { get; }

    public bool Read()
    {
      return InnerReader.Read();
    }

    public void Dispose()
    {
      InnerReader.Dispose();
    }
  }
}
