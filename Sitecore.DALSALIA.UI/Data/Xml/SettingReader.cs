/*
 * Loads saved connection settings from setting.xml into a dictionary keyed by direction plus
 * provider name. Read walks every DirectionType value and, inside each, every DataSource value,
 * looking for child elements named after the lowercased enum names. It builds one ProviderArgs per
 * element it finds, from that element's attributes and nested properties. A missing file, root or
 * element just yields fewer entries rather than an error.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.DC.Utils;

namespace Sitecore.DALSALIA.Data.Xml
{
    public class SettingReader
    {

        private static readonly string settingsFileName = "setting.xml";
        private static readonly string rootTag = "settings";
        private static readonly string deleteIfExistAttribute = "overwrite";
        private static readonly string connectionAttribute = "connection";
        private static readonly string propertiesTag = "properties";
        private static readonly string propertyTag = "property";
        private static readonly string nameAttribuet = "name";
        private static readonly string valueAttribuet = "value";


        public static IDictionary<string, ProviderArgs> Read()
        {
            var setting = new Dictionary<string, ProviderArgs>();
            // The file name is relative, so it resolves against the process's current directory.
            if (File.Exists(settingsFileName))
            {
                XElement root = XDocument.Load(settingsFileName).Element(rootTag);
                if (root != null)
                {
                    foreach (var t in DirectionType.GetValues(typeof(DirectionType)))
                    {
                        // Example: DirectionType.SOURCE with DataSource.MYSQL reads the mysql
                        // element under the source element under settings, and stores the result
                        // under the key "sourcemysql".
                        XElement directionElement = root.Element(t.ToString().ToLower());
                        if (directionElement != null)
                        {
                            foreach (DataSource provider in DataSource.GetValues(typeof(DataSource)))
                            {
                                XElement dataSource = directionElement.Element(provider.ToString().ToLower());
                                if (dataSource != null)
                                {
                                    // A missing connection attribute becomes an empty string; the
                                    // overwrite attribute text is passed to BoolUtil.GetBool with
                                    // true as the second argument.
                                    ProviderArgs args = new ProviderArgs(GetAttribute(dataSource, connectionAttribute), provider,
                                           GetProperties(dataSource),
                                           BoolUtil.GetBool(GetAttribute(dataSource, deleteIfExistAttribute), true));

                                    setting.Add(t.ToString().ToLower() + provider.ToString().ToLower(), args);
                                }
                            }
                        }
                    }
                }
            }
            return setting;
        }

        /// <summary>
        /// Returns the attribute's text, or an empty string when the attribute is absent, so
        /// callers never receive null.
        /// </summary>
        private static string GetAttribute(XElement source, string name)
        {
            XAttribute attribute = source.Attribute(name);
            if (attribute != null)
            {
                return attribute.Value;
            }
            return string.Empty;
        }

        private static IDictionary<string, string> GetProperties(XElement element)
        {
            var dictionary = new Dictionary<string, string>();
            XElement properties = element.Element(propertiesTag);
            if (properties != null)
            {
                // Only direct property children of the properties element are read; entries whose
                // name is missing or empty are skipped, and a repeated name makes Dictionary.Add
                // throw ArgumentException.
                foreach (var property in properties.Elements(propertyTag))
                {
                    string name = GetAttribute(property, nameAttribuet);
                    if (!string.IsNullOrEmpty(name))
                        dictionary.Add(name, GetAttribute(property, valueAttribuet));
                }
            }
            return dictionary;
        }
    }
}
