/*
 * Exposes one slot of a DynamicProperties' Values store as a grid property whose caption, type,
 * description, converter and category are fixed at construction; reads and writes always go to the
 * owner given to the constructor, whatever component the caller passes.
 */
using System;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath.BasicFuntionEditorPropertyModels
{
    /// <summary>
    /// One entry of a DynamicProperties' Values shown as a property: it reads and writes the entry
    /// under its name, and every value written raises IsDirtyChanged.
    /// </summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Source of every read and write; the component arguments of GetValue and SetValue are not
        /// used.
        /// </summary>
        private readonly DynamicProperties m_owner;
        private readonly string m_displayName;
        private readonly Type m_propertyType;
        private readonly string m_description;
        private readonly TypeConverter m_converter;
        private readonly string m_category;

        public CustomPropertyDescriptor(DynamicProperties owner, string name, string displayName, Type propertyType, Attribute[] attributes,
            string description, TypeConverter converter, string category)
            : base(name, attributes)
        {
            m_owner = owner;
            m_displayName = displayName;
            m_propertyType = propertyType;
            m_description = description;
            m_converter = converter;
            m_category = category;
        }

        public event EventHandler IsDirtyChanged;

        public override string DisplayName => m_displayName;

        public override string Description => m_description;

        public override string Category => m_category;

        /// <summary>
        /// The given converter; with none, the default converter of the property type.
        /// </summary>
        public override TypeConverter Converter => m_converter ?? base.Converter;

        public override Type ComponentType => typeof(DynamicProperties);

        public override bool IsReadOnly => false;

        public override Type PropertyType => m_propertyType;

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            return m_owner.Values[Name];
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            // The store is updated before the notifications, so handlers reading the value see the
            // new one.
            m_owner.Values[Name] = value;
            // Raises the handlers registered through AddValueChanged for the owner object;
            // handlers added for another component are not called.
            OnValueChanged(m_owner, EventArgs.Empty);
            IsDirtyChanged?.Invoke(this, EventArgs.Empty);
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Always false, together with CanResetValue, so the value is never reset and never
            // reported as differing from a default.
            return false;
        }
    }
}
