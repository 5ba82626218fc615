// Stand-in for the CMS host's Sitecore.Install.Framework.ProcessingContext: the context of one installation run.
using System.Collections.Generic;

namespace Sitecore.Install.Framework
{
  public class ProcessingContext : IProcessingContext
  {
    public IDictionary<string, object> Data { get; } = new Dictionary<string, object>();

    public IList<IProcessor<IProcessingContext>> PostActions { get; } = new List<IProcessor<IProcessingContext>>();
  }
}
