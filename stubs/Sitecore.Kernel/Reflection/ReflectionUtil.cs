// Stand-in for the CMS host's Sitecore.Reflection.ReflectionUtil: finds, calls and sets members by name, as config-built objects need.
using System;
using System.Reflection;

namespace Sitecore.Reflection
{
  public static class ReflectionUtil
  {
    public static object CreateObject(Type type, object[] parameters)
    {
      return Activator.CreateInstance(type, parameters);
    }

    // The method of that name whose parameters take the given values.
    public static MethodInfo GetMethod(Type type, string methodName, bool ignoreCase, bool includeNonPublic, bool includeInherited, object[] parameters)
    {
      BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
      if (includeNonPublic)
      {
        flags |= BindingFlags.NonPublic;
      }
      if (!includeInherited)
      {
        flags |= BindingFlags.DeclaredOnly;
      }
      foreach (MethodInfo method in type.GetMethods(flags))
      {
        if (string.Compare(method.Name, methodName, ignoreCase) == 0 && Accepts(method.GetParameters(), parameters))
        {
          return method;
        }
      }
      return null;
    }

    public static object InvokeMethod(MethodInfo method, object[] parameters, object obj)
    {
      return method.Invoke(obj, parameters);
    }

    public static PropertyInfo GetPropertyInfo(object obj, string propertyName)
    {
      return obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
    }

    public static object GetProperty(object obj, string propertyName)
    {
      PropertyInfo property = GetPropertyInfo(obj, propertyName);
      return property == null ? null : property.GetValue(obj, null);
    }

    // Config values come as text: they are converted to the property's type (enums by name).
    public static bool SetProperty(object obj, string propertyName, object value)
    {
      PropertyInfo property = GetPropertyInfo(obj, propertyName);
      if (property == null)
      {
        throw new MissingMemberException(obj.GetType().FullName, propertyName);
      }
      Type type = property.PropertyType;
      if (value is string && type != typeof(string))
      {
        value = type.IsEnum ? Enum.Parse(type, (string)value, true) : Convert.ChangeType(value, type);
      }
      property.SetValue(obj, value, null);
      return true;
    }

    private static bool Accepts(ParameterInfo[] parameterInfos, object[] parameters)
    {
      if (parameterInfos.Length != parameters.Length)
      {
        return false;
      }
      for (int i = 0; i < parameters.Length; i++)
      {
        if (parameters[i] != null && !parameterInfos[i].ParameterType.IsInstanceOfType(parameters[i]))
        {
          return false;
        }
      }
      return true;
    }

    public static object CreateObject(string typeName)
    {
      return Activator.CreateInstance(Type.GetType(typeName, true));
    }
  }
}
