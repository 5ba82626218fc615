/*
 * Same connection string and script output as DatabaseCreatedArgs, for the Deleted event.
 */
namespace Sitecore.DALSALIA.Data.Event
{
    public class DatabaseDeletedArgs : DatabaseCreatedArgs
    {
        public DatabaseDeletedArgs(string connectionString, string scriptOutput)
            : base(connectionString, scriptOutput)
        {
        }
    }
}
