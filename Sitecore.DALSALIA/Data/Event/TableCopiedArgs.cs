/*
 * Carries the same table as TableCopyingArgs, for the TableCopied event.
 */
namespace Sitecore.DALSALIA.Data.Event
{
    public class TableCopiedArgs : TableCopyingArgs
    {
        public TableCopiedArgs(IDbTable table) : base(table)
        {
        }
    }
}
