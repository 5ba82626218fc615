/*
 * Parses loose boolean text: null or empty gives the default, and only "true", "yes" or "1",
 * ignoring case, give true.
 */
using System;

namespace Sitecore.DALSALIA.UI.DC.Utils
{
    public class BoolUtil
    {
        public static bool GetBool(string value, bool defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return value.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("yes", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("1", StringComparison.OrdinalIgnoreCase);
        }
    }
}
