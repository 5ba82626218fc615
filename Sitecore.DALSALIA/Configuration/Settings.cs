/*
 * Exposes the current application domain's base directory as a static property.
 */
using System;

namespace Sitecore.DALSALIA.Configuration {
    public class Settings {
        public static string BaseDirectory {
            get {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
    }
}
