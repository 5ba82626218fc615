// Declared so the pages build; converting IDs of virtual items is issue 16's work.
namespace Sitecore.V6DBConversion.Processors
{
  using System;
  using Sitecore.Data;

  public class ProxyProcessor
  {
    private readonly IOutput output;

    public ProxyProcessor(IOutput output)
    {
      this.output = output;
    }

    public ProcessingResult Process(Database database)
    {
      throw new NotImplementedException("Converting IDs of virtual items is not written yet.");
    }
  }
}
