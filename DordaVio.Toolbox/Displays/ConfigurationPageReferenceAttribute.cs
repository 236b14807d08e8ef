using System;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Defines a reference to an external configuration page.</summary>
  /// <remarks>Derived types must also derive from <see cref="ConfigurationPage"/> and must provide a parameterless constructor.</remarks>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple=true, Inherited=false)]
  public sealed class ConfigurationPageReferenceAttribute: Attribute {
    /// <summary>
    /// Several of these attributes may sit on one class, one for each referenced page type.
    /// </summary>
    private Type m_type;

    /// <summary>Initializes a new instance of the <see cref="ConfigurationPageReferenceAttribute"/> class with
    /// the specified type.</summary>
    /// <param name="type">The referenced <see cref="ConfigurationPage"/>-derived type.</param>
    /// <exception cref="ArgumentNullException"><paramref name="type"/> is a null reference.</exception>
    public ConfigurationPageReferenceAttribute(Type type) {
      // Null is rejected, so Type is never null; whether the type really derives from
      // ConfigurationPage is not checked here.
      if(type == null)
        throw new ArgumentNullException("type");

      m_type = type;
    }

    /// <summary>Gets the type of the <see cref="ConfigurationPage"/>-derived type.</summary>
    public Type Type {
      get {
        return m_type;
      }
    }
  }
}
