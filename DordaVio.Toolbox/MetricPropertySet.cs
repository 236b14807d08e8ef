/*
 * MetricPropertySet is a keyed property set for one metric stream that adds metric defaults
 * (decimal places, display and valid ranges, colours, autoscale) on top of its base. Every
 * property name it uses comes from the factory's GetStandardPropertyDisplayName and is cached per
 * instance in a lazily filled field. GetDefault and GetDefaultIdentifiers must stay in step: the
 * eleven names listed by GetDefaultIdentifiers are the eleven that GetDefault answers when the
 * base has no value. The factory keeps these sets as its local copies, writes them into its
 * SerializationInfo, and builds a fresh one from a key to compare current values against defaults
 * in CanRevert.
 */
namespace DordaVio.Toolbox
{
    using Integration;
    using DordaVio.DataAnalysis;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Serializable because MetricPropertyFactory.GetObjectData adds each local set as a value and
    /// its deserialization constructor casts the values back to this type.
    /// </summary>
    [Serializable()]
    internal sealed class MetricPropertySet : KeyedPropertySet
    {
        /// <summary>
        /// Cached property names, one per standard property. Each stays null until its getter is
        /// first read, then holds the looked-up name for the life of the instance.
        /// </summary>
        private string m_TagNameIdentifier;
        private string m_DisplayNameIdentifier;
        private string m_QuantityIdentifier;
        private string m_UnitIdentifier;
        private string m_UserUnitIdentifier;
        private string m_DecimalPlacesIdentifier;
        private string m_ColorIdentifier;
        private string m_UseDefaultColorIdentifier;
        private string m_DisplayMaximumIdentifier;
        private string m_DisplayMinimumIdentifier;
        private string m_AutoscaleIdentifier;
        private string m_UseValidRangesIdentifier;
        private string m_ValidValueMaximumIdentifier;
        private string m_ValidValueMinimumIdentifier;
        private string m_ValueColorMaximumIdentifier;
        private string m_ValueColorMinimumIdentifier;
        
        /// <summary>
        /// Construct a basic PropertySet with default values using the specified key.
        /// </summary>
        /// <param name="key">The associated key</param>
        public MetricPropertySet(QuantifiedName key) : base(key)
        {

        }

        /// <summary>
        /// Construct a basic PropertySet with a specified key and copies values from another set
        /// </summary>
        /// <param name="key">The name of the property set</param>
        /// <param name="copyFrom">Another property set to copy values from (null for empty)</param>
        public MetricPropertySet(QuantifiedName key, PropertySet copyFrom) : base(key, copyFrom)
        {

        }
        
        /// <summary>
        /// Used by the serializer. All stored state is restored by the base, and any identifier
        /// field left null is refilled by its getter on first use.
        /// </summary>
        private MetricPropertySet(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
        
        /// <summary>
        /// This function is called to retrieve a default value.
        /// </summary>
        /// <param name="name">The name of the default value</param>
        /// <returns>The default value, or null.</returns>
        protected override object GetDefault(string name)
        {
            // The base is asked first, so any default it supplies wins. Only names it returns null
            // for fall through to the metric defaults below.
            object ret = base.GetDefault(name);
            if (ret == null)
            {
                // Names are compared with string ==, which is value equality in C#. A name
                // matching no branch keeps ret null, which tells callers there is no default.
                if (name == this.DecimalPlacesIdentifier)
                {
                    // Boxed as int, so a reader must unbox to int; a cast straight to double
                    // throws InvalidCastException.
                    ret = 3;
                }
                else if (name == this.UseDefaultColorIdentifier)
                {
                    ret = false;
                }
                else if (name == this.UseValidRangesIdentifier)
                {
                    ret = false;
                }
                else if (name == this.AutoscaleIdentifier)
                {
                    ret = false;
                }
                else if (name == this.DisplayMaximumIdentifier)
                {
                    // Boxed as double. Display and valid ranges both default to 0.0 up to 1000.0,
                    // so a new set shows values in that range until it is changed.
                    ret = 1000.0;
                }
                else if (name == this.ValidValueMaximumIdentifier)
                {
                    ret = 1000.0;
                }
                else if (name == this.DisplayMinimumIdentifier)
                {
                    ret = 0.0;
                }
                else if (name == this.ValidValueMinimumIdentifier)
                {
                    ret = 0.0;
                }
                else if (name == this.ValueColorMaximumIdentifier)
                {
                    // Values above the colour range show red and values below show royal blue. The
                    // series colour also defaults to royal blue.
                    ret = System.Drawing.Color.Red;
                }
                else if (name == this.ValueColorMinimumIdentifier)
                {
                    ret = System.Drawing.Color.RoyalBlue;
                }
                else if (name == this.ColorIdentifier)
                {
                    ret = System.Drawing.Color.RoyalBlue;
                }
            }
            return ret;
        }
        /// <summary>
        /// Determines whether a default value is read only
        /// </summary>
        /// <param name="name">The name of the default value</param>
        /// <returns>
        /// True, if the value is read only, false otherwise.
        /// Values that are not in the default set should return true.
        /// </returns>
        /// <remarks>
        /// This method should always return false for values in the defaults set and true otherwise
        /// </remarks>
        protected override bool IsDefaultReadOnly(string name)
        {
            // Delegates entirely, so whether a metric default is read only is decided by the base
            // for every name, including the eleven added here.
            return base.IsDefaultReadOnly(name);
        }
        
        /// <summary>
        /// Gets the identifiers of all default values
        /// </summary>
        /// <returns>
        /// A string containing identifier that can be passed to the default delegate
        /// </returns>
        protected override string[] GetDefaultIdentifiers()
        {
            // The 11 here must equal the number of names written below. Adding a default means
            // changing this size, the indices, the copy offset and a branch in GetDefault
            // together.
            var toAppend = base.GetDefaultIdentifiers();
            // Example: if the base returns 5 names, ret has 16 slots, with the metric names at 0
            // through 10 and the base names at 11 through 15.
            var ret = new string[toAppend.Length + 11];
            
            ret[0] = this.DecimalPlacesIdentifier;
            ret[1] = this.ColorIdentifier;
            ret[2] = this.UseDefaultColorIdentifier;
            ret[3] = this.DisplayMaximumIdentifier;
            ret[4] = this.DisplayMinimumIdentifier;
            ret[5] = this.AutoscaleIdentifier;
            ret[6] = this.UseValidRangesIdentifier;
            ret[7] = this.ValidValueMaximumIdentifier;
            ret[8] = this.ValidValueMinimumIdentifier;
            ret[9] = this.ValueColorMaximumIdentifier;
            ret[10] = this.ValueColorMinimumIdentifier;

            // Copies the base names after the metric names. An offset below 11 would overwrite
            // metric names, and one above would leave null slots at the end.
            toAppend.CopyTo(ret, 11);
            return ret;
        }

        /// <summary>
        /// The five protected overrides give the base the names of the properties it handles
        /// itself. The factory's proxy_Changed reads the tag name through the same
        /// GetStandardPropertyDisplayName call, so the name it looks up matches the name stored
        /// here.
        /// </summary>
        protected override string TagNameIdentifier
        {
            get 
            {
                if (this.m_TagNameIdentifier == null)
                {
                    // Looked up on first read only. Later reads return the cached string without
                    // calling the factory again.
                    this.m_TagNameIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.TagName);
                }
                return this.m_TagNameIdentifier;
            }
        }

        protected override string DisplayNameIdentifier
        {
            get 
            {
                if (this.m_DisplayNameIdentifier == null)
                {
                    this.m_DisplayNameIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayName);
                }
                return this.m_DisplayNameIdentifier;
            }
        }

        protected override string QuantityIdentifier
        {
            get 
            {
                if (this.m_QuantityIdentifier == null)
                {
                    this.m_QuantityIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Quantity);
                }
                return this.m_QuantityIdentifier;
            }
        }

        protected override string UnitIdentifier
        {
            get 
            {
                if (this.m_UnitIdentifier == null)
                {
                    this.m_UnitIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit);
                }
                return this.m_UnitIdentifier;
            }
        }

        protected override string UserUnitIdentifier
        {
            get 
            {
                if (this.m_UserUnitIdentifier == null)
                {
                    this.m_UserUnitIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UserUnit);
                }
                return this.m_UserUnitIdentifier;
            }
        }

        /// <summary>
        /// The private identifiers below are used only by GetDefault and GetDefaultIdentifiers to
        /// name the metric defaults.
        /// </summary>
        private string DecimalPlacesIdentifier
        {
            get 
            {
                if (this.m_DecimalPlacesIdentifier == null)
                {
                    this.m_DecimalPlacesIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);
                }
                return this.m_DecimalPlacesIdentifier;
            }
        }

        private string ColorIdentifier
        {
            get 
            {
                if (this.m_ColorIdentifier == null)
                {
                    this.m_ColorIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Color);
                }
                return this.m_ColorIdentifier;
            }
        }

        private string UseDefaultColorIdentifier
        {
            get 
            {
                if (this.m_UseDefaultColorIdentifier == null)
                {
                    this.m_UseDefaultColorIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseDefaultColor);
                }
                return this.m_UseDefaultColorIdentifier;
            }
        }

        private string DisplayMaximumIdentifier
        {
            get 
            {
                if (this.m_DisplayMaximumIdentifier == null)
                {
                    // DisplayMax and DisplayMin bound the shown range. ValidValueMax and
                    // ValidValueMin are separate names with the same 1000.0 and 0.0 defaults.
                    this.m_DisplayMaximumIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMax);
                }
                return this.m_DisplayMaximumIdentifier;
            }
        }

        private string DisplayMinimumIdentifier
        {
            get 
            {
                if (this.m_DisplayMinimumIdentifier == null)
                {
                    this.m_DisplayMinimumIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMin);
                }
                return this.m_DisplayMinimumIdentifier;
            }
        }

        private string AutoscaleIdentifier
        {
            get 
            {
                if (this.m_AutoscaleIdentifier == null)
                {
                    this.m_AutoscaleIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Autoscale);
                }
                return this.m_AutoscaleIdentifier;
            }
        }

        private string UseValidRangesIdentifier
        {
            get 
            {
                if (this.m_UseValidRangesIdentifier == null)
                {
                    // This name holds the flag for valid ranges, which defaults to false in
                    // GetDefault until set on the set.
                    this.m_UseValidRangesIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseValidRanges);
                }
                return this.m_UseValidRangesIdentifier;
            }
        }

        private string ValidValueMaximumIdentifier
        {
            get 
            {
                if (this.m_ValidValueMaximumIdentifier == null)
                {
                    this.m_ValidValueMaximumIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMax);
                }
                return this.m_ValidValueMaximumIdentifier;
            }
        }

        private string ValidValueMinimumIdentifier
        {
            get 
            {
                if (this.m_ValidValueMinimumIdentifier == null)
                {
                    this.m_ValidValueMinimumIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMin);
                }
                return this.m_ValidValueMinimumIdentifier;
            }
        }

        private string ValueColorMaximumIdentifier
        {
            get 
            {
                if (this.m_ValueColorMaximumIdentifier == null)
                {
                    // Names the colour used above the range, which defaults to red. The minimum
                    // colour further down defaults to royal blue.
                    this.m_ValueColorMaximumIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValueColorMax);
                }
                return this.m_ValueColorMaximumIdentifier;
            }
        }

        private string ValueColorMinimumIdentifier
        {
            get 
            {
                if (this.m_ValueColorMinimumIdentifier == null)
                {
                    // Same lazy lookup as the other identifiers. This is the last of the eleven
                    // names that GetDefaultIdentifiers places at index 10.
                    this.m_ValueColorMinimumIdentifier = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValueColorMin);
                }
                return this.m_ValueColorMinimumIdentifier;
            }
        }
    }
}
