using System;
using System.Collections.Generic;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Denotes that the assembly contains types marked with <see cref="DisplayAttribute"/> or <see cref="Display3DAttribute"/>.</summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false, Inherited=false)]
  public sealed class ContainsDisplaysAttribute: Attribute {
    /// <summary>Initializes a new instance of the <see cref="ContainsDisplaysAttribute"/> class with the
    /// specified contained <see cref="Display"/>-derived types.</summary>
    /// <param name="types">The contained <see cref="Display"/>-derived type. This can be <c>null</c>.</param>
    public ContainsDisplaysAttribute(Type[] types) {
      Types = types;
    }

    /// <summary>Gets the contained <see cref="Display"/>-derived types.</summary>
    /// <remarks>This value will be <c>null</c> if the assembly defines no <see cref="Display"/>-derived types.</remarks>
    public IEnumerable<Type> Types { get; }
  }
}
