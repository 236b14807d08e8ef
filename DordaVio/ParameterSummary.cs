/*
 * Describes one parameter for a property grid: name, type, display name, description, default
 * value, category and optional type converter. The shorter constructors chain to the full one and
 * default the display name to the name, the description to empty, the default value to null, the
 * category to CategoryAttribute.Default's text and the converter to null. Equality and hashing use
 * only name, type and category. Only the default value can change after construction.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DordaVio
{
    // Holds information used to construct the properties window used to manipulate parameters for Filters and Estimators
    [Serializable]
    public class ParameterSummary : IEquatable<ParameterSummary>
    {
        #region Constructors

        public ParameterSummary(string name, Type type) : this(name, type, name, string.Empty, null) { }

        public ParameterSummary(string name, Type type, string displayName, string description, object defaultValue)
            : this(name, type, displayName, description, defaultValue, CategoryAttribute.Default.Category, null) { }

        public ParameterSummary(string name, Type type, string displayName, string description, object defaultValue, string category)
            : this(name, type, displayName, description, defaultValue, category, null) { }

        /// <summary>
        /// No argument is checked. A null type makes ToString throw, and a null name, type or
        /// category makes GetHashCode throw.
        /// </summary>
        public ParameterSummary(string name, Type type, string displayName, string description, object defaultValue, string category, TypeConverter typeConverter)
        {
            m_name = name;
            m_type = type;
            m_displayName = displayName;
            m_description = description;
            m_defaultValue = defaultValue;
            m_category = category;
            m_typeConverter = typeConverter;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            string text = $"{Type.Name} {Name}";

            if (!string.IsNullOrEmpty(Description))
                text += " /* " + Description + " */";

            return text;
        }

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public Type Type
        {
            get
            {
                return m_type;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        public string Description
        {
            get
            {
                return m_description;
            }
        }

        /// <summary>
        /// This is the only settable property. Because Equals and GetHashCode ignore it, changing
        /// it does not move the summary within a hash set or dictionary.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return m_defaultValue;
            }
            set
            {
                m_defaultValue = value;
            }
        }

        public string Category
        {
            get
            {
                return m_category;
            }
        }

        /// <summary>
        /// XML serialization skips the converter, and the [NonSerialized] field keeps it out of
        /// binary serialization too, so a deserialized summary has a null TypeConverter.
        /// </summary>
        [XmlIgnore]
        public TypeConverter TypeConverter
        {
            get
            {
                return m_typeConverter;
            }
        }

        #endregion

        #region IEquatable<ParameterSummary> implementation

        // The essential portion of a parameter summary is its name and type, however, we also use
        // the category for grouping (whch can be changed by the user), so we use the category in addition
        // to the name and type in the calculation to see if two parameter summaries are in the same category
        public override int GetHashCode()
        {
            // Equal summaries share name, type and category, so XOR of the three hashes agrees
            // with Equals. Name and category compare with ordinal, case-sensitive string equality.
            return m_name.GetHashCode() ^ m_type.GetHashCode() ^ m_category.GetHashCode();
        }

        public bool Equals(ParameterSummary other)
        {
            bool isEqual = false;

            if (other != null)
            {
                if (m_name == other.m_name && m_type == other.m_type && m_category == other.m_category)
                    isEqual = true;
            }

            return isEqual;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ParameterSummary);
        }

        /// <summary>
        /// Two nulls are equal through ReferenceEquals, and a null left side against a non-null is
        /// false. Otherwise Equals decides, and it also returns false for a null right side.
        /// </summary>
        public static bool operator ==(ParameterSummary a, ParameterSummary b)
        {
            bool isEqual = false;

            if (ReferenceEquals(a, b))
                isEqual = true;
            else if (!ReferenceEquals(a, null))
                isEqual = a.Equals(b);

            return isEqual;
        }

        public static bool operator !=(ParameterSummary a, ParameterSummary b)
        {
            return !(a == b);
        }

        #endregion

        #region Private members

        private readonly string m_name;
        private readonly Type m_type;
        private readonly string m_displayName;
        private readonly string m_description;
        private object m_defaultValue;
        private readonly string m_category;
        [NonSerialized]
        private readonly TypeConverter m_typeConverter;

        #endregion
    }
}
