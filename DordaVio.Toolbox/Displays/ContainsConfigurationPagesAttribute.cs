using System;
using System.Collections.Generic;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Denotes that the assembly contains types marked with <see cref="ConfigurationPageAttribute"/>.</summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false, Inherited=false)]
  public sealed class ContainsConfigurationPagesAttribute: Attribute {
    /// <summary>Initializes a new instance of the <see cref="ContainsConfigurationPagesAttribute"/> class with the
    /// specified contained <see cref="ConfigurationPage"/>-derived type.</summary>
    /// <param name="types">The contained <see cref="ConfigurationPage"/>-derived type. This can be <c>null</c>.</param>
    public ContainsConfigurationPagesAttribute(Type[] types) {
      // The array is kept as given, so Types may be null or empty and callers must handle both.
      Types = types;
    }

    /// <summary>Gets the contained <see cref="ConfigurationPage"/>-derived types.</summary>
    /// <remarks>This value will be <c>null</c> if the assembly defines no types.</remarks>
    public IEnumerable<Type> Types { get; }
  }
}
