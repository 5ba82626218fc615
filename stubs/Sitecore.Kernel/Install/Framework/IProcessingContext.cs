// Stand-in for the CMS host's Sitecore.Install.Framework.IProcessingContext: what one installation run shares: named
// data and the actions to run after the entries are installed.
using System.Collections.Generic;

namespace Sitecore.Install.Framework
{
  public interface IProcessingContext
  {
    IDictionary<string, object> Data { get; }

    IList<IProcessor<IProcessingContext>> PostActions { get; }
  }
}
