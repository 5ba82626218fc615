/*
 * Reads tuning settings from a current-user registry key and falls back to built-in defaults when
 * the key or value is missing.
 */
using Microsoft.Win32;

namespace Sitecore.DALSALIA.Regedit {
    public class DcRegistry {
        public static readonly string ApplicationKey = "Software\\Sitecore\\DC";
        public static readonly string DefaultTimeOutValue = "DefaultTimeOut";
        public static readonly string OracleDeleteDatabaseTrialValue = "OracleDeleteDatabaseTrial";
        public static readonly string OracleDeleteDatabaseRespiteValue = "OracleDeleteDatabaseRespite";
        public static readonly string InsertTransactionPacketValue = "InsertTransactionPacket";
        public static readonly string ConnectionTimeoutValue = "ConnectionTimeout";


        /// <summary>
        /// Returns null when either the key or the named value does not exist, and the properties
        /// below turn that null into their default.
        /// </summary>
        public static object GetValue(string name) {
            var key = Registry.CurrentUser.OpenSubKey(ApplicationKey);
            if (key != null)
                return key.GetValue(name);
            return null;
        }

        public static int DefaultTimeOut {
            // The unboxing cast expects a DWORD; a value stored as another type, such as a string,
            // throws InvalidCastException instead of falling back to 60000.
            get { return (int)(GetValue(DefaultTimeOutValue) ?? 60000); }
        }

        public static int OracleDeleteDatabaseTrial {
            get { return (int)(GetValue(OracleDeleteDatabaseTrialValue) ?? 3); }
        }

        public static int OracleDeleteDatabaseRespite {
            get { return (int)(GetValue(OracleDeleteDatabaseRespiteValue) ?? 5000); }
        }

        public static int InsertTransactionPacket {
            get { return (int)(GetValue(InsertTransactionPacketValue) ?? 10000); }
        }

        public static int ConnectionTimeout {
            get { return (int)(GetValue(ConnectionTimeoutValue) ?? 30); }
        }

    }
}
