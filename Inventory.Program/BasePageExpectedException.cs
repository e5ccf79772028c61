/*
 * An exception type that carries a message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Inventory.Program
{
    public sealed class BasePageExpectedException : Exception
    {
        public BasePageExpectedException()
        {
        }

        public BasePageExpectedException(string message) : base(message)
        {
        }

        public BasePageExpectedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The private serialization constructor lets the runtime rebuild the exception, and being
        /// sealed means no subclass needs it.
        /// </summary>
        private BasePageExpectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
