/*
 * Runs version commands with logging turned off. It asks the factory for Preview processors for
 * the nested commands, so that they can report changes without applying them.
 */
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.Data.Items;
using Sitecore.Data;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.Globalization;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class PreviewItemVersionChangedProcessor : ItemVersionChangedProcessor
    {
        protected override void Log(LogLevel level, string text)
        { }

        protected override IItemProcessor GetCommandProcessor(ICommand command)
        {
            return SinkItemFactory.GetCommandProcessor(command.CommandPrefix, UpgradeAction.Preview);
        }
    }
}
