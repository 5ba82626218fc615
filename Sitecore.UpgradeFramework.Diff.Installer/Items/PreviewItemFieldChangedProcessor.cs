/*
 * Runs the field-change checks and records contingency entries, but makes no write and produces no
 * log output.
 */
using Sitecore.Data.Fields;
using Sitecore.Data.Items;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class PreviewItemFieldChangedProcessor : ItemFieldChangedProcessor
    {
        protected override void Log(LogLevel level, string text)
        {
        }

        protected override void UpdateField(Field field, ChangeEntry entry)
        {
        }
    }
}
