/*
 * Holds script arguments by name and by 1-based position. A named add also appends the value at
 * the next position, so the first value can be read by its name or by "1".
 */
using System.Collections.Generic;

namespace Sitecore.DALSALIA.Processes
{
  public class ArgumentCollection
  {
    Dictionary<string,string> arguments = new Dictionary<string, string>();
    int position = 0;

    public void AddArgument(string name, string value)
    {      
      arguments[name] = value;
      AddArgument(value);
    }

    public void AddArgument(string value)
    {
      arguments[(++position).ToString()] = value;
    }

    public string this[string name]
    {
      // A missing key throws KeyNotFoundException from the dictionary.
      get { return arguments[name]; }
    }
  }
}
