using System;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Defines a configuration page.</summary>
  /// <remarks>Derived types must also derive from <see cref="ConfigurationPage"/> and must provide a parameterless constructor.</remarks>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=false)]
  public sealed class ConfigurationPageAttribute: Attribute {
    /// <summary>
    /// The name is stored as given; an empty string is accepted.
    /// </summary>
    private string m_name;

    /// <summary>Initializes a new instance of the <see cref="ConfigurationPageAttribute"/> class with
    /// the specified name.</summary>
    /// <param name="name">The name of the <see cref="ConfigurationPage"/>-derived type.</param>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is <c>null</c>.</exception>
    public ConfigurationPageAttribute(string name) {
      // A null name is rejected here, so Name is never null for any instance.
      if(name == null)
        throw new ArgumentNullException("name");

      m_name = name;
    }

    /// <summary>Gets the name of the <see cref="ConfigurationPage"/>-derived type.</summary>
    public string Name {
      get {
        return m_name;
      }
    }
  }
}
