/*
 * Exception type for data errors, offering the standard constructors: empty, message only, message
 * with an inner exception, and the protected serialization one.
 */
using System;
using System.Runtime.Serialization;
namespace Sitecore.DALSALIA.Data
{
    public class DbException : Exception
    {
        public DbException()
        {
        }

        public DbException(string message) : base(message)
        {
        }

        public DbException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DbException(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }
    }
}
