using System;
using System.Reflection;
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter
{
    /// <summary>
    /// A discovered input or output type, named by its <see cref="NameAttribute"/>.
    /// </summary>
    public sealed class ConverterType
    {
        public ConverterType(Type type)
        {
            Type = type;
            Name = type.GetCustomAttribute<NameAttribute>()?.Name ?? type.Name;
        }

        public string Name { get; }

        public Type Type { get; }

        /// <summary>
        /// Creates an instance; an exception of the constructor comes wrapped in a
        /// TargetInvocationException.
        /// </summary>
        public object Create()
        {
            return Activator.CreateInstance(Type);
        }
    }
}
