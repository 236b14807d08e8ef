using System;

namespace DordaVio {
    /// <summary>
    /// Represents an attribute used to register a configuration page for a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class ConfigurationPageAttribute : Attribute {
        private readonly string m_name;
        private readonly Type m_type;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationPageAttribute"/> class.
        /// </summary>
        public ConfigurationPageAttribute(string pageName, Type controlType) {
            m_name = pageName;
            m_type = controlType;
        }

        /// <summary>
        /// Gets the name of the page.
        /// </summary>
        /// <value>The name of the page.</value>
        public string PageName {
            get { return m_name; }
        }
        
        /// <summary>
        /// Gets the type of the page.
        /// </summary>
        /// <value>The type of the page.</value>
        public Type PageType {
            get { return m_type; }
        }
    }
}
