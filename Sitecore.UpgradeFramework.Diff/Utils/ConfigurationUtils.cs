/*
 * Builds objects from an XML configuration tree supplied by a ConfigReader; each reader's tree is
 * loaded once into an XmlDocument kept in m_configuration. A node becomes an object through the
 * first route that works: a named factory, a ref/path reference to another node, or a type or
 * assembly/class name. If none works, the node yields its text with $(...) variables substituted.
 * Child elements are then assigned as properties by reflection: ordinary ones at once, and
 * hint="defer" ones only in the path-based CreateObject, after any singleton has been cached. Both
 * m_cache and m_configuration are shared static state keyed by the reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Xml;

using Sitecore.Configuration;
using Sitecore.Diagnostics;
using Sitecore.IO;
using Sitecore.Reflection;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.Xml;

namespace Sitecore.UpgradeFramework.Diff.Utils
{
    internal static class ConfigurationUtils
    {
        /// <summary>
        /// Guards creation of m_configuration and the insertion of new documents into it.
        /// </summary>
        private static readonly object m_initializationLock = new object();
        /// <summary>
        /// Singleton objects keyed by a (reader, configPath) tuple; only nodes marked
        /// singleInstance="true" are stored.
        /// </summary>
        private static readonly Hashtable m_cache = new Hashtable();
        private static IDictionary<ConfigReader,XmlDocument> m_configuration = null;

        /// <summary>
        /// Evaluates the XPath relative to the root element of that reader's document.
        /// </summary>
        public static XmlNodeList GetConfigNodes(string xpath, ConfigReader reader)
        {
            return GetConfiguration(reader).DocumentElement.SelectNodes(xpath);
        }

        /// <summary>
        /// Resolves configPath to a node and builds the object, or returns the cached instance when
        /// one exists. Returns null when the path matches nothing or the node has mode="off", and
        /// rebuilds non-singleton nodes on every call. Example: a singleInstance node is created,
        /// cached, then given its deferred properties; a second call with the same reader and path
        /// returns that same object without assigning them again.
        /// </summary>
        public static object CreateObject(string configPath, string[] parameters, ConfigReader reader)
        {
            object obj;
            object key = Tuple.Create(reader, configPath);
            lock (m_cache.SyncRoot)
            {
                obj = m_cache[key];
                if (obj == null)
                {
                    XmlNode configNode = GetConfigNode(configPath, reader);
                    if (configNode != null)
                    {
                        if (XmlUtil.GetAttribute("mode", configNode) == "off")
                        {
                            return null;
                        }
                        obj = CreateObject(configNode, parameters, reader);
                        if ((obj != null) && (XmlUtil.GetAttribute("singleInstance", configNode) == "true"))
                        {
                            // The instance is cached before its deferred properties are assigned.
                            // Because the lock is reentrant on the same thread, a deferred
                            // property whose ref names this same path string gets this instance
                            // back instead of a new one.
                            m_cache[key] = obj;
                        }
                        // Assigns only the hint="defer" children; the node-based overload has
                        // already set all the others.
                        AssignProperties(configNode, parameters, obj, true, reader);
                    }
                }
            }
            return obj;
        }


        internal static XmlNode GetConfigNode(string xpath, ConfigReader reader)
        {
            return GetConfiguration(reader).DocumentElement.SelectSingleNode(xpath);
        }


        public static object CreateObject(XmlNode configNode, ConfigReader reader)
        {
            return CreateObject(configNode, null, reader);
        }

        /// <summary>
        /// Stops at the first creation route that yields an object; if none does, it returns the
        /// node's substituted text as a string. An IInitializable instance receives the node first
        /// and may turn off reflection-based assignment of its non-deferred properties.
        /// </summary>
        private static object CreateObject(XmlNode configNode, string[] parameters, ConfigReader reader)
        {
            object instance = CreateFromFactory(configNode, parameters, reader);
            if (instance == null)
            {
                instance = CreateFromReference(configNode, parameters, reader);
            }
            if (instance == null)
            {
                instance = CreateFromTypeName(configNode, parameters, reader);
            }
            if (instance == null)
            {
                return GetStringValue(configNode, parameters);
            }
            bool assignProperties = true;
            if (instance is IInitializable)
            {
                IInitializable initialize = instance as IInitializable;
                initialize.Initialize(configNode);
                assignProperties = initialize.AssignProperties;
            }
            if (assignProperties)
            {
                AssignProperties(configNode, parameters, instance, false, reader);
            }
            return instance;
        }

        /// <summary>
        /// Collects the property children that match the deferred flag and builds each one's value.
        /// These are passed on as a flat name/value array, e.g. ["Timeout", "30", "Handlers",
        /// list]. Children whose value comes back null, such as hint="setting" nodes, are left out.
        /// </summary>
        private static void AssignProperties(XmlNode configNode, string[] parameters, object obj, bool deferred, ConfigReader reader)
        {
            XmlNodeList childNodes = configNode.ChildNodes;
            ArrayList list = new ArrayList();
            foreach (XmlNode node in childNodes)
            {
                if (IsPropertyNode(node, parameters, deferred))
                {
                    list.Add(node);
                }
            }
            if (list.Count > 0)
            {
                List<object> properties = new List<object>(list.Count * 2);
                foreach (XmlNode propertyNode in list)
                {
                    string propertyName = propertyNode.Name;
                    object innerObject = GetInnerObject(propertyNode, parameters, reader);
                    if (innerObject != null)
                    {
                        properties.Add(propertyName);
                        properties.Add(innerObject);
                    }
                }
                AssignProperties(obj, properties.ToArray());
            }
        }

        /// <summary>
        /// Reads the array two entries at a time, name then value, and ignores a trailing unpaired
        /// entry. ObjectList values are added entry by entry; any other value is set directly, and
        /// a failure becomes a ConfigurationErrorsException.
        /// </summary>
        private static void AssignProperties(object obj, object[] properties)
        {
            if (properties != null)
            {
                for (int i = 0; i < (properties.Length - 1); i += 2)
                {
                    string propertyName = properties[i] as string;
                    object value = properties[i + 1];
                    Assert.IsNotNull(propertyName, "propertyName", false);
                    if (value is ObjectList)
                    {
                        ObjectList list = value as ObjectList;
                        ArrayList entries = list.List;
                        for (int j = 0; j < (entries.Count - 1); j += 2)
                        {
                            string key = entries[j] as string;
                            object entryValue = entries[j + 1];
                            // A named add method is called with (key, value) when the entry has a
                            // key, and with (value) alone when it does not. Without an add method,
                            // keyed entries go into an IDictionary property and unkeyed ones into
                            // an IList property, which must already be non-null on the object.
                            if (list.AddMethod.Length > 0)
                            {
                                object[] parameters = (key.Length > 0) ? new object[] { key, entryValue } : new object[] { entryValue };
                                MethodInfo method = ReflectionUtil.GetMethod(obj.GetType(), list.AddMethod, true, true, true, parameters);
                                Assert.IsNotNull(method, "Could not find add method: " + list.AddMethod + " (type: " + obj.GetType().FullName + ")");
                                ReflectionUtil.InvokeMethod(method, parameters, obj);
                            }
                            else
                            {
                                PropertyInfo propertyInfo = ReflectionUtil.GetPropertyInfo(obj, propertyName);
                                Assert.IsNotNull(propertyInfo, "Could not get property info of: " + propertyName + " (type: " + obj.GetType().FullName + ")");
                                if (key.Length > 0)
                                {
                                    if (!MainUtil.IsType(propertyInfo.PropertyType, typeof(IDictionary)))
                                    {
                                        throw new ConfigurationErrorsException("Could not assign values to the property: " + propertyName + " (it is not an IDictionary)");
                                    }
                                    IDictionary dictionary = propertyInfo.GetValue(obj, new object[0]) as IDictionary;
                                    dictionary[key] = entryValue;
                                }
                                else
                                {
                                    if (!MainUtil.IsType(propertyInfo.PropertyType, typeof(IList)))
                                    {
                                        throw new ConfigurationErrorsException("Could not assign values to the property: " + propertyName + " (it is not an IList)");
                                    }
                                    IList targetList = propertyInfo.GetValue(obj, new object[0]) as IList;
                                    targetList.Add(entryValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            ReflectionUtil.SetProperty(obj, propertyName, value);
                        }
                        catch
                        {
                            throw new ConfigurationErrorsException("Could not find property '" + propertyName + "' on object of type: " + obj.GetType().FullName);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Decides what a property or constructor param node stands for. That is a nested object
        /// for ref/type/path elements, its substituted text when it has no children, and nothing
        /// for hint="setting". List or raw hints give an ObjectList; otherwise the value is an
        /// object built from its first child node.
        /// </summary>
        private static object GetInnerObject(XmlNode paramNode, string[] parameters, ConfigReader reader)
        {
            if (IsObjectNode(paramNode))
            {
                return CreateObject(paramNode, parameters, reader);
            }
            XmlNodeList childNodes = paramNode.SelectNodes("node()");
            if (childNodes.Count <= 0)
            {
                return GetStringValue(paramNode, parameters);
            }
            string attribute = XmlUtil.GetAttribute("hint", paramNode);
            if (attribute == "setting")
            {
                return null;
            }
            // Example: hint="list:AddHandler" gives a list whose add method name is the text after
            // the prefix, AddHandler, and hint="raw:Add" gives Add. Raw entries keep the
            // XmlElement itself as the value, after its attributes' variables are replaced.
            bool isList = attribute.StartsWith("list:") || (attribute == "list");
            bool isRaw = attribute.StartsWith("raw:");
            if (!isList && !isRaw)
            {
                return CreateObject(childNodes[0], parameters, reader);
            }
            ObjectList list = new ObjectList(StringUtil.Mid(attribute, isRaw ? 4 : 5));
            foreach (XmlNode node in childNodes)
            {
                // Only element children become entries; text and comment nodes between them are
                // skipped, as are entries whose value is null.
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (isRaw)
                    {
                        ReplaceVariables(node, parameters);
                    }
                    string key = XmlUtil.GetAttribute("key", node);
                    object value = isRaw ? node : CreateObject(node, parameters, reader);
                    if (value != null)
                    {
                        list.Add(key, value);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// For a non-element node the enclosing element is used instead. Variables then come from
        /// the elements above that element, not from its own attributes.
        /// </summary>
        private static string GetStringValue(XmlNode node, string[] parameters)
        {
            XmlNode contextNode = node;
            if (contextNode.NodeType != XmlNodeType.Element)
            {
                contextNode = contextNode.ParentNode;
            }
            return ReplaceVariables(node.InnerText, contextNode, parameters);
        }

        /// <summary>
        /// Walks upward from node's parent and stops at a non-element or once no "$(" remains. At
        /// each element, every attribute replaces $(attributeName) and $(name) becomes the
        /// element's name, so the nearest ancestor wins. Positional $(0), $(1) and so on are then
        /// filled from parameters. Example: "$(root)/x" in an element whose parent is &lt;a
        /// root="/data"&gt; becomes "/data/x".
        /// </summary>
        private static string ReplaceVariables(string value, XmlNode node, string[] parameters)
        {
            for (node = node.ParentNode; (node != null) && (node.NodeType == XmlNodeType.Element) && (value.IndexOf("$(") >= 0); node = node.ParentNode)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    string variable = "$(" + attribute.LocalName + ")";
                    value = value.Replace(variable, attribute.Value);
                }
                value = value.Replace("$(name)", node.LocalName);
            }
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    value = value.Replace("$(" + i + ")", parameters[i]);
                }
            }
            return value;
        }


        /// <summary>
        /// Rewrites the element's attribute values in place, so the substituted values stay in the
        /// cached configuration document for later reads.
        /// </summary>
        private static void ReplaceVariables(XmlNode node, string[] parameters)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                attribute.Value = ReplaceVariables(attribute.Value, node, parameters);
            }
        }

        /// <summary>
        /// An element counts as an object definition when it has a ref, type or path attribute.
        /// </summary>
        private static bool IsObjectNode(XmlNode node)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                return false;
            }
            return ((XmlUtil.HasAttribute("ref", node) || XmlUtil.HasAttribute("type", node)) || XmlUtil.HasAttribute("path", node));
        }

        /// <summary>
        /// Property children are elements other than &lt;param&gt;, which feed constructor
        /// arguments, whose hint is not "skip". Their defer hint must match the requested pass, so
        /// each child is assigned in only one of the two passes.
        /// </summary>
        private static bool IsPropertyNode(XmlNode node, string[] parameters, bool deferred)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                return false;
            }
            if (node.Name == "param")
            {
                return false;
            }
            if (XmlUtil.GetAttribute("hint", node) == "skip")
            {
                return false;
            }
            bool isDeferred = XmlUtil.GetAttribute("hint", node) == "defer";
            if (deferred != isDeferred)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Constructor arguments come from the &lt;param&gt; children in document order, each built
        /// like a property value.
        /// </summary>
        private static object CreateFromTypeName(XmlNode configNode, string[] parameters, ConfigReader reader)
        {
            Type type = CreateType(configNode, parameters);
            if (type != null)
            {                
                object[] constructorParameters = GetConstructorParameters(configNode, parameters, reader);
                return ReflectionUtil.CreateObject(type, constructorParameters);
            }
            return null;
        }

        private static object[] GetConstructorParameters(XmlNode configNode, string[] parameters, ConfigReader reader)
        {
            XmlNodeList list = configNode.SelectNodes("param");
            object[] constructorParameters = new object[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                constructorParameters[i] = GetInnerObject(list[i], parameters, reader);
            }
            return constructorParameters;
        }

        /// <summary>
        /// A type attribute is looked up ignoring case, first by Type.GetType and then in each
        /// loaded assembly, and must resolve. Otherwise both assembly and class attributes are
        /// needed; an optional namespace is joined to the class with '.', and the assembly is
        /// loaded from the mapped path. Returns null when neither form is present.
        /// </summary>
        private static Type CreateType(XmlNode configNode, string[] parameters)
        {
            string attribute = XmlUtil.GetAttribute("type", configNode);
            if (attribute.Length > 0)
            {
                Type type = Type.GetType(attribute, false, true);
                if (type == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(attribute, false, true);
                        if (type != null)
                        {
                            break;
                        }
                    }
                }
                Assert.IsNotNull(type, "Could not resolve type name: " + attribute);
                return type;
            }
            string fileName = XmlUtil.GetAttribute("assembly", configNode);
            string className = XmlUtil.GetAttribute("class", configNode);
            className = FileUtil.MakePath(XmlUtil.GetAttribute("namespace", configNode), className, '.');
            if ((className.Length <= 0) || (fileName.Length <= 0))
            {
                return null;
            }
            fileName = FileUtil.MapPath(fileName);
            Assembly loadedAssembly = Assembly.LoadFrom(fileName);
            Assert.IsNotNull(loadedAssembly, "Could load assembly: '" + fileName + "'");
            if (loadedAssembly != null)
            {
                Type foundType = FindType(className, loadedAssembly);
                Assert.IsNotNull(foundType, "Could not find type: '" + className + "' in assembly: '" + fileName + "'");
                return foundType;
            }
            return null;
        }

        /// <summary>
        /// Matches the full name exactly and case-sensitively, and only among exported types.
        /// </summary>
        private static Type FindType(string className, Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.FullName == className)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// A ref attribute takes precedence over path. The target is built through the path-based
        /// CreateObject, so its singleton cache applies. A null result, for example from a
        /// mode="off" target, fails the assertion.
        /// </summary>
        private static object CreateFromReference(XmlNode configNode, string[] parameters, ConfigReader reader)
        {
            string attribute = XmlUtil.GetAttribute("ref", configNode);
            if (attribute.Length == 0)
            {
                attribute = XmlUtil.GetAttribute("path", configNode);
            }
            if (attribute.Length > 0)
            {
                string[] callParameters = GetCallParameters(configNode, parameters);
                object referenced = CreateObject(attribute, callParameters, reader);
                Assert.IsNotNull(referenced, "Could not create object from reference path: " + attribute);
                return referenced;
            }
            return null;
        }

        /// <summary>
        /// The i == 0 clause makes the first pass unconditional, so the result always starts with
        /// whatever param0 yields, even when that attribute is absent. Later indexes are read while
        /// param1, param2 and so on exist, stopping at the first gap. Example: param0="a"
        /// param1="b" param3="d" yields ["a", "b"].
        /// </summary>
        private static string[] GetCallParameters(XmlNode configNode, string[] parameters)
        {
            ArrayList list = null;
            int i = 0;
            for (string attributeName = "param" + i; XmlUtil.HasAttribute(attributeName, configNode) || (i == 0); attributeName = "param" + i)
            {
                if (list == null)
                {
                    list = new ArrayList();
                }
                list.Add(XmlUtil.GetAttribute(attributeName, configNode));
                i++;
            }
            if (list != null)
            {
                return (list.ToArray(typeof(string)) as string[]);
            }
            return null;
        }


        /// <summary>
        /// Applies only when both factory and ref attributes are set, and passes the ref value to
        /// the factory's GetObject. A null result lets CreateObject fall through to the reference
        /// route with the same ref.
        /// </summary>
        private static object CreateFromFactory(XmlNode configNode, string[] parameters, ConfigReader reader)
        {
            string attribute = XmlUtil.GetAttribute("factory", configNode);
            string reference = XmlUtil.GetAttribute("ref", configNode);
            if ((attribute.Length > 0) && (reference.Length > 0))
            {
                IFactory factory = GetFactory(attribute, reader);
                if (factory != null)
                {
                    return factory.GetObject(reference);
                }
            }
            return null;
        }

        /// <summary>
        /// The factory node is looked up by id under factories and must exist. It is built through
        /// the node-based CreateObject, which does not use m_cache, so a new factory object is made
        /// on each call.
        /// </summary>
        private static IFactory GetFactory(string name, ConfigReader reader)
        {
            string xpath = "factories/factory[@id='" + name + "']";
            XmlNode configNode = GetConfigNode(xpath, reader);
            Assert.IsNotNull(configNode, "Could not find config node for factory: " + name + " (path: " + xpath + ")");
            return (CreateObject(configNode, reader) as IFactory);
        }

        /// <summary>
        /// The first lookup runs without the lock. On a miss, the root node from
        /// reader.GetConfigNode, which must not be null, is deep-copied into a new document stored
        /// under that reader.
        /// </summary>
        private static XmlDocument GetConfiguration(ConfigReader reader)
        {
            if (m_configuration != null && m_configuration.ContainsKey(reader))
            {
                return m_configuration[reader];
            }
            
            lock (m_initializationLock)
            {      
                if (m_configuration == null)
                {
                    m_configuration = new Dictionary<ConfigReader, XmlDocument>();
                }
                var configurationRootNode = reader.GetConfigNode();

                Assert.IsNotNull(configurationRootNode, "Could not read Sitecore Diff configuration.");
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.ImportNode(configurationRootNode, true));
                m_configuration[reader] = doc;              
                return m_configuration[reader];
            }
        }

    }


}
