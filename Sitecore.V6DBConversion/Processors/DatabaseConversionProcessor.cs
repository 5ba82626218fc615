/*
 * Asks ProviderFactory for a conversion provider matching the database, then either reports its
 * conversion status or runs its schema update. A missing provider maps to NotSupported or Failed.
 */
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Data.Items;
using Sitecore.IO;
using Sitecore.V6DBConversion.Providers;

namespace Sitecore.V6DBConversion.Processors
{
  public class DatabaseConversionProcessor
  {
    private readonly IOutput output;
    
    public DatabaseConversionProcessor(IOutput output)
    {
      this.output = output;
    }

    public DatabaseStatus GetStatus(Database database)
    {
      var conversionProvider = ProviderFactory.GetProvider(database);
      if (conversionProvider == null)
      {
        return DatabaseStatus.NotSupported;
      }

      return conversionProvider.GetDatabaseStatus();
    }

    public ProcessingResult Process(Database database)
    {
      // The keep-alive timer spans provider lookup and schema update and is disposed on both
      // returns, including the early failure.
      using (new KeepAliveTimer(output))
      {
        var conversionProvider = ProviderFactory.GetProvider(database);
        if (conversionProvider == null)
        {
          output.Error("Can't convert the database since cannot find a supported data provider");
          return ProcessingResult.Failed;
        }

        var result = conversionProvider.UpdateDBSchema(output);
        // A true from UpdateDBSchema maps to Successed, false to Failed.
        return result ? ProcessingResult.Successed : ProcessingResult.Failed;
      }
    }
  }
}
