using System;

namespace Sitecore.DALSALIA.Data.Provider.Attributes {
    public class AttributeUtil {
        /// <summary>
        /// Gets the class attribute of the type passed in.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="attributeType">Type of the attribute.</param>
        public static Attribute GetClassCustomAttribute(Type type, Type attributeType) {
            var attributes = type.GetCustomAttributes(attributeType, false);

            return attributes.Length > 0 ? attributes[0] as Attribute : null;
        }
    }
}
