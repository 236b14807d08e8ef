/*
 * Exception for a missing connection to a remote host. The parameterless constructor supplies a
 * default message, and the protected serialization constructor lets the exception be rebuilt on
 * deserialization, as [Serializable] requires.
 */
using System;
using System.Runtime.Serialization;

namespace DordaVio
{
    [Serializable]
    public class NotConnectedException : Exception
    {
        #region Constructors

        public NotConnectedException()
            : base("Not connected to remote host")
        {
        }

        public NotConnectedException(string message)
            : base(message)
        {
        }

        public NotConnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
