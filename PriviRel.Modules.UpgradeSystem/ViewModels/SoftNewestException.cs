/*
 * An exception type with the usual four constructors, each passing its arguments straight to the
 * matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace PriviRel.Modules.UpgradeSystem.ViewModels
{
    public sealed class SoftNewestException : Exception
    {
        public SoftNewestException()
        {
        }

        public SoftNewestException(string message)
            : base(message)
        {
        }

        public SoftNewestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization, restoring its message and inner exception
        /// from info.
        /// </summary>
        public SoftNewestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
