using System;

namespace OracleTransferCore
{
    /// <summary>
    /// Summary description for IMigratorEvents.
    /// </summary>
    public interface IMigratorEvents
    {
        void Log(string message);
        void Error(Exception e);
        void ResetCounter();
        void Step();
    }
}
