/*
 * Same connection string and script output as DatabaseCreatedArgs, for the Finalized event.
 */
namespace Sitecore.DALSALIA.Data.Event
{
    public class DatabaseFinalizedArgs : DatabaseCreatedArgs
    {
        public DatabaseFinalizedArgs(string connectionString, string scriptOutput) 
            : base(connectionString, scriptOutput)
        {
        }
    }
}
