/*
 * Creates objects and sets fields through reflection. The name-based CreateObject overloads
 * resolve a Type while ignoring case, then the Type overload picks the public constructor whose
 * parameter types are the runtime types of the supplied arguments and invokes it. When no
 * constructor matches, it returns null, so callers can retry with other arguments.
 */
using System;
using System.Reflection;
using Sitecore.DALSALIA.Diagnostic;

namespace Sitecore.DALSALIA.Reflection
{
  public class ReflectionUtil
  {
    public static object CreateObject(string type, Assembly assembly, object[] parameters)
    {
      
      // The lookup ignores case and does not throw; an unknown name gives a null Type, which then
      // meets the ArgumentNotNull check.
      Type objectType = assembly.GetType(type, false, true);
      return CreateObject(objectType, parameters);
    }

    public static object CreateObject(string type, object[] parameters)
    {
      // Type.GetType with a namespace-qualified name and no assembly searches only the calling
      // assembly and the core library.
      Type objectType = Type.GetType(type, false, true);
      return CreateObject(objectType, parameters);
    }

    public static object CreateObject(Type type, object[] parameters)
    {
      Assert.ArgumentNotNull(type, "type");
      Assert.ArgumentNotNull(parameters, "parameters");

      ConstructorInfo constructorInfo = GetConstructorInfo(type, parameters);

      if (constructorInfo != null)
      {
        object result = constructorInfo.Invoke(parameters);

        if (result != null)
        {
          return result;
        }
      }

      return null;
    }

    public static ConstructorInfo GetConstructorInfo(Type type, object[] construtorParameters)
    {
      Assert.ArgumentNotNull(type, "type");
      Assert.ArgumentNotNull(construtorParameters, "construtorParameters");

      // An empty argument array selects the parameterless constructor.
      Type[] parametersTypes = Type.EmptyTypes;
      if (construtorParameters.Length > 0)
      {
        parametersTypes = new Type[construtorParameters.Length];
        for (int index = 0; index < construtorParameters.Length; index++)
        {
          // GetType is called on every element, so a null argument raises NullReferenceException
          // here.
          parametersTypes[index] = construtorParameters[index].GetType();
        }
      }

      // Returns null when no public instance constructor has this exact signature.
      return type.GetConstructor(parametersTypes);
    }

    public static object Clone(object obj)
    {
      object result = null;
      // An object that does not implement ICloneable yields null rather than itself.
      if (obj is ICloneable)
      {
        result = (obj as ICloneable).Clone();
      }

      return result;
    }

    public static void SetField<T,V>(T obj, string field, V value)
    {
      SetField(obj, field, value, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField);
    }

    public static void SetField<T, V>(T obj, string field, V value, BindingFlags flags)
    {      
      // The member is resolved on the static type T, not on the object's runtime type; the default
      // flags reach non-public instance fields.
      typeof(T).InvokeMember(field, flags, null, obj, new object[] { value });
    }
  }
}
