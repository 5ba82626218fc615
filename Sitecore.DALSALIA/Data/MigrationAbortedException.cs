/*
 * Exception type that signals a migration stopped before it finished. The parameterless
 * constructor supplies a fixed default message, and the others forward a message, an inner
 * exception or serialized state to Exception.
 */
namespace Sitecore.DALSALIA.Data
{
    using System;
    using System.Runtime.Serialization;

    public class MigrationAbortedException : Exception
    {
        #region Constructors and Destructors

        public MigrationAbortedException()
            : this("Migration was aborted.")
        {
        }

        public MigrationAbortedException(string message)
            : base(message)
        {
        }

        public MigrationAbortedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that lets the exception be rebuilt from SerializationInfo when
        /// it is deserialized.
        /// </summary>
        protected MigrationAbortedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
