/*
 * Finds and ends an Oracle user's sessions through V$SESSION. GetSessions opens the connection,
 * reads username, sid and serial# for matching rows, and closes the connection in finally. Kill by
 * username fetches that list first, then reopens the connection for each session, issues ALTER
 * SYSTEM KILL SESSION and closes it again. Each step calls Open itself, so the connection is
 * expected to be closed on entry.
 */
namespace Sitecore.DALSALIA.Data.Oracle
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    internal static class OracleSessionManager
    {

        public static IEnumerable<OracleUserSession> GetSessions(this IDbConnection connection, string username)
        {
            try
            {
                connection.Open();
                IDbCommand command = connection.CreateCommand();
                // The column is lowercased but the parameter is not, so the caller must pass a
                // lowercase name; "SCOTT" never matches, while "scott" does.
                command.CommandText =
                    "SELECT username, sid, serial# from V$SESSION where lower(username)=:username";

                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "username";
                // A null username is sent as DBNull, and lower(username)=NULL matches no row, so
                // the result is an empty list.
                parameter.Value = (object)username ?? DBNull.Value;
                command.Parameters.Add(parameter);

                var result = new List<OracleUserSession>();

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // sid and serial# are read with GetValue and turned into strings rather
                        // than read with GetString.
                        result.Add(new OracleUserSession(
                                       reader.GetString(0),
                                       reader.GetValue(1).ToString(),
                                       reader.GetValue(2).ToString()));
                    }
                }

                // The whole list is built before returning, so reading finishes before finally
                // closes the connection.
                return result;
            }
            finally
            {
                connection.Close();
            }
        }

        public static void Kill(IDbConnection connection, string username)
        {
            Kill(connection, GetSessions(connection, username));
        }

        public static void Kill(this IDbConnection connection, IEnumerable<OracleUserSession> users)
        {
            // If one kill throws, finally closes the connection and the exception leaves the loop,
            // so the remaining sessions are not killed.
            foreach (var user in users)
            {
                try
                {
                    connection.Open();
                    IDbCommand command = connection.CreateCommand();
                    // For example, SID 123 and Serial 45 give: alter system kill session '123,
                    // 45'.
                    command.CommandText = string.Format(
                        "alter system kill session '{0}, {1}'", user.SID, user.Serial);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// Immutable record of one V$SESSION row, with SID and Serial kept as the strings that were
    /// read.
    /// </summary>
    internal class OracleUserSession
    {
        public OracleUserSession(string user, string sid, string serial)
        {
            this.User = user;
            this.SID = sid;
            this.Serial = serial;
        }

        public string SID { get; private set; }

        public string Serial { get; private set; }

        public string User { get; private set; }
    }
}
