// Stand-in for the CMS host's Sitecore.Install.Framework.AspectBase: an object that carries other objects by type.
using System;
using System.Collections.Generic;

namespace Sitecore.Install.Framework
{
  public class AspectBase
  {
    private readonly Dictionary<Type, object> aspects = new Dictionary<Type, object>();

    public void AddAspect<T>(T aspect)
    {
      aspects[typeof(T)] = aspect;
    }

    public T GetAspect<T>()
    {
      object aspect;
      return aspects.TryGetValue(typeof(T), out aspect) ? (T)aspect : default(T);
    }
  }
}
