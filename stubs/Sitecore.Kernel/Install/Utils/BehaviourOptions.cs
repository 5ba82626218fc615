// Stand-in for the CMS host's Sitecore.Install.Utils.BehaviourOptions: the install options a package entry's properties
// hold under a prefix ("<prefix>mode" = Overwrite or Skip).
using System;
using System.Collections.Generic;

namespace Sitecore.Install.Utils
{
  public class BehaviourOptions
  {
    public BehaviourOptions(IDictionary<string, string> properties, string prefix)
    {
      string mode;
      InstallMode itemMode;
      if (properties.TryGetValue(prefix + "mode", out mode) && Enum.TryParse(mode, true, out itemMode))
      {
        ItemMode = itemMode;
      }
    }

    public InstallMode ItemMode { get; }
  }
}
