/*
 * Declares a sealed, serializable exception type that holds only a message and an optional inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace Inventory.Persistence.SingleUser
{
    [Serializable]
    public sealed class OutdatedSchemaException : Exception
    {
        public OutdatedSchemaException() { }
        public OutdatedSchemaException(string message) : base(message) { }
        public OutdatedSchemaException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Binary serialization finds this constructor by reflection to rebuild the exception, so
        /// it can stay private.
        /// </summary>
        private OutdatedSchemaException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
