// Declared so the pages build; converting masters to branches is issue 16's work.
namespace Sitecore.V6DBConversion.Processors
{
  using System;
  using Sitecore.Data;

  public class MasterConversionProcessor
  {
    private readonly IOutput output;

    public MasterConversionProcessor(IOutput output)
    {
      this.output = output;
    }

    public ProcessingResult Process(Database database)
    {
      throw new NotImplementedException("Converting masters to branches is not written yet.");
    }
  }
}
