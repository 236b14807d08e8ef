/*
 * Exception for an enum argument that holds a value the enum does not define. The three-argument
 * constructor builds its message from the argument name, the value and the enum type's name, for
 * example "The value for argument 'mode' (7) is invalid for Enum type 'Color'.". The parameterless
 * constructor passes a null message, so Exception supplies its default text.
 */
using System;
using System.Runtime.Serialization;

namespace DordaVio
{
    [Serializable]
    public class UnexpectedEnumValueException : Exception
    {
        #region Constructors

        public UnexpectedEnumValueException()
            : this(null)
        {
        }

        public UnexpectedEnumValueException(string message)
            : base(message)
        {
        }

        public UnexpectedEnumValueException(string variableName, int value, Type enumClass)
            : base($"The value for argument '{variableName}' ({value.ToString()}) is invalid for Enum type '{enumClass.Name}'.")
        {
        }

        public UnexpectedEnumValueException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public UnexpectedEnumValueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
