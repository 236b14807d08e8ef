using System;
using DordaVio.Toolbox.Controls.Converters;
using System.Windows.Data;

namespace DordaVio.Toolbox.Export.Metrics.Definitions
{
    /// <summary>
    /// Outing Property class.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Property} \"{Token}\"")]
    public class OutingProperty
    {
        /// <summary>
        /// Gets or sets the converter.
        /// </summary>
        /// <value>The converter.</value>
        public IValueConverter Converter { get; set; } = new ToStringConverter();

        internal OutingProperty(string property, string name, string token, string description, object exampleValue)
        {
            Property = property;
            Name = name;
            Token = token;
            Description = description;
            ExampleValue = exampleValue;
        }
        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <value>The property.</value>
        public string Property
        {
            get;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get;
        }

        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <value>The token.</value>
        public string Token
        {
            get;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get;
        }

        /// <summary>
        /// Gets the example value.
        /// </summary>
        /// <value>The example value.</value>
        public object ExampleValue
        {
            get;
        }

        /// <summary>
        /// Gets or sets the converter parameter.
        /// </summary>
        /// <value>The converter parameter.</value>
        public object ConverterParameter
        {
            get; set;
        }
    }
}
