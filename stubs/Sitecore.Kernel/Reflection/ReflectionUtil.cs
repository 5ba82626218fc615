// Stand-in for the CMS host's Sitecore.Reflection.ReflectionUtil: creates an object from its type name ("type, assembly").
using System;

namespace Sitecore.Reflection
{
  public static class ReflectionUtil
  {
    public static object CreateObject(string typeName)
    {
      return Activator.CreateInstance(Type.GetType(typeName, true));
    }
  }
}
