/*
 * Exception raised when the module fails to load, with or without the exception that caused the
 * failure.
 */
using System;
using System.Runtime.Serialization;
namespace b
{
    using System;
    using System.Runtime.Serialization;

    [Serializable()]
    internal class ModuleLoadException : System.Exception
    {
        /// <summary>
        /// Same text as the message ThrowNestedModuleLoadException passes to
        /// ModuleLoadExceptionHandlerException.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException) { }

        public ModuleLoadException(string message) : base(message) { }
    }
}
