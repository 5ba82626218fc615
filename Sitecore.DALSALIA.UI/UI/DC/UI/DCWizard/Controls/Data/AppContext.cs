/*
 * Shared static state: on first use the static constructor reads the saved settings once and sets
 * the Source and Target indexes to zero.
 */
using System.Collections.Generic;
using Sitecore.DALSALIA.Data.Xml;
using Sitecore.DALSALIA.UI.Data.Form;

namespace Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls.Data
{
    class AppContext
    {
        static AppContext()
        {
            Settings = SettingReader.Read();
            Source = 0;
            Target = 0;
        }

        public static IDictionary<string, ProviderArgs> Settings { get; private set; }

        public static int Source { get; set; }

        public static int Target { get; set; }
    }
}
