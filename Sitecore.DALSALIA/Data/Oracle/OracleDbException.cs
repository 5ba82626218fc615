/*
 * Oracle-specific subclass of DbException with internal constructors and a private deserialization
 * constructor, each forwarding its arguments unchanged to the base class.
 */
namespace Sitecore.DALSALIA.Data.Oracle
{
    using System;
    using System.Runtime.Serialization;

    public class OracleDbException : DbException
    {
        #region Constructors and Destructors

        internal OracleDbException()
        {
        }

        internal OracleDbException(string msg)
            : base(msg)
        {
        }

        internal OracleDbException(string msg, Exception ex)
            : base(msg, ex)
        {
        }

        private OracleDbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
