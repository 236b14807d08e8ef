/*
 * Load-failure exception for when cleanup itself fails: the inner exception is the primary failure
 * and NestedException the later one. Both survive serialization, and ToString prints both in
 * labelled sections.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace b
{
    using System;
    using System.Runtime.Serialization;
    using System.Security;

    [Serializable()]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private Exception _nestedException;
        /// <summary>
        /// Placeholders: {0} the exception type, {1} its message, {2} the primary (inner) exception
        /// text, {3} the nested exception text.
        /// </summary>
        private const string formatString =
            "\n{0}: {1}" +
            "\n--- Start of primary exception ---\n{2}" +
            "\n--- End of primary exception ---\n" +
            "\n--- Start of nested exception ---\n{3}" +
            "\n--- End of nested exception ---\n";

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Type nestedExceptionType = typeof(Exception);
            string nestedExceptionKey = "NestedException";
            // Reads the key GetObjectData writes, so a serialized instance keeps its nested
            // exception.
            NestedException = (Exception)info.GetValue(nestedExceptionKey, nestedExceptionType);
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return _nestedException;
            }
            set
            {
                _nestedException = value;
            }
        }

        public override string ToString()
        {
            string defaultString;
            string innerExceptionString;
            // A missing inner or nested exception, or a null message, appears as an empty section
            // rather than causing an error in Format.
            if (InnerException != null)
            {
                innerExceptionString = InnerException.ToString();
            }
            else
            {
                innerExceptionString = String.Empty;
            }
            if (NestedException != null)
            {
                defaultString = NestedException.ToString();
            }
            else
            {
                defaultString = String.Empty;
            }
            string result = String.Format(formatString, GetType(), Message != null ? Message : String.Empty, innerExceptionString != null ? innerExceptionString : String.Empty, defaultString != null ? defaultString : String.Empty);
            return result;
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            Type typeofKeyField = typeof(Exception);
            Exception nestedExceptionKeyField = NestedException;
            // Stored with the declared type Exception so the deserializing constructor can read it
            // back under the same key and type.
            info.AddValue("NestedException", nestedExceptionKeyField, typeofKeyField);
        }
    }
}
