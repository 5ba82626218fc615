// Stand-in for the CMS host's Sitecore.Configuration.ObjectList: the key/value pairs of a config list, with the method that adds them.
using System.Collections;

namespace Sitecore.Configuration
{
  public class ObjectList
  {
    private readonly ArrayList list = new ArrayList();
    private readonly string addMethod;

    public ObjectList(string addMethod)
    {
      this.addMethod = addMethod;
    }

    // Keys and values alternate: key, value, key, value, ...
    public ArrayList List
    {
      get { return list; }
    }

    public string AddMethod
    {
      get { return addMethod; }
    }

    public void Add(string key, object value)
    {
      list.Add(key);
      list.Add(value);
    }
  }
}
