using System;
using System.Runtime.Serialization;
using System.Security;

namespace c
{
    /// <summary>
    /// Custom exceptions indicating load failure of C++ module containing custom constructors
    /// </summary>
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Text that tells the reader a second failure happened while the first module load failure
        /// was being handled.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ModuleLoadException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">
        /// The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).
        /// </exception>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    /// <summary>
    /// Exception occurs when the exception handler for a C++ module fails 
    /// during a constructor.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// The four slots are the exception type, the message, the primary (inner) exception and
        /// the nested exception, each shown between its own start and end markers.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        //This is a nested .NET exception that occurs because
        //the primary exception (InnerException) handler for a C++ module failed.
        private Exception m_nestedException;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadExceptionHandlerException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">
        /// The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).
        /// </exception>
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the value under the same "NestedException" key that GetObjectData writes, so a
            // round trip keeps the nested exception; renaming one key without the other breaks it.
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadExceptionHandlerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="nestedException">The nested exception.</param>
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            this.m_nestedException = nestedException;
        }

        /// <summary>
        /// Nested exception returns or stores the exception thrown by during handling of outer exception.
        /// </summary>
        /// <value>The nested exception.</value>
        public Exception NestedException
        {
            get { return this.m_nestedException; }
            set { this.m_nestedException = value; }
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <returns>
        /// A string representation of the current exception.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public override string ToString()
        {
            // A missing inner or nested exception is printed as an empty block between its markers
            // instead of causing an error.
            string innerString = this.InnerException != null ? this.InnerException.ToString() : String.Empty;
            string nestedString = this.m_nestedException != null ? this.m_nestedException.ToString() : String.Empty;
            string s = String.Format(formatString, GetType(), Message != null ? Message : String.Empty, innerString != null ? innerString : String.Empty, nestedString != null ? nestedString : String.Empty);
            return s;
        }

        /// <summary>
        /// Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <PermissionSet>
        ///   <IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="$(TARGETPATH)"/>
        ///   <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter"/>
        /// </PermissionSet>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The value is stored with the declared type Exception, so a null nested exception can
            // still be written and read back.
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }
    }
}
