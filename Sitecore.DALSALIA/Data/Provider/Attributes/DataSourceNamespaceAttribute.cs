/*
 * Tags an enum, at most once, with a default namespace string that readers get back through
 * DefaultNameSpace.
 */
using System;

namespace Sitecore.DALSALIA.Data.Provider.Attributes {
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public class DataSourceNamespaceAttribute : Attribute {
        public DataSourceNamespaceAttribute(string defaultNameSpace) {
            this.DefaultNameSpace = defaultNameSpace;
        }

        public string DefaultNameSpace { get; private set; }
    }
}
