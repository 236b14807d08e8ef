/*
 * Turns a reflected math function into the list of editable parameters shown for it and the
 * matching array of default values. GetParameterSummary walks the method's parameters in declared
 * order and reads display name, description and category attributes from each. It picks a default
 * value and an optional converter by parameter type, then appends property-set entries chosen by
 * the method's return type. DefaultObject takes the default of each summary in that same order, so
 * index i of the array lines up with summary i. QuantifiedNameTypeConverter is attached to channel
 * parameters so an editor can offer the channel names the AdvancedMath manager knows for one
 * quantity.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Converts between plain text and QuantifiedName for one fixed Quantity, and supplies the list
    /// of channel names an editor can pick from.
    /// </summary>
    internal class QuantifiedNameTypeConverter : TypeConverter
    {
        /// <summary>
        /// The quantity is fixed at construction; every value parsed by this converter is tagged
        /// with it and the suggested names are requested for it.
        /// </summary>
        public QuantifiedNameTypeConverter(Quantity quantity)
        {
            Quantity = quantity;
        }

        public Quantity Quantity { get; }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning false makes the list suggestions only, so a name not in the list can still be
        /// typed and converted.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Names are fetched from the shared manager on every request rather than cached here.
            AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();

            List<string> quantifiedNames = manager.ChannelNames(Quantity);
            // With no names available the method returns null rather than an empty collection.
            if (quantifiedNames == null)
            {
                return null;
            }

            return new TypeConverter.StandardValuesCollection(quantifiedNames);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            object result;
            // Only strings are handled here; for example "Speed" becomes a QuantifiedName with
            // Name "Speed" and this converter's Quantity, and any other source type goes to the
            // base converter.
            string str = value as string;
            if (str != null)
            {
                result = new QuantifiedName(str, Quantity);
            }
            else
            {
                result = base.ConvertFrom(context, culture, value);
            }
            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            object result;
            if (destinationType == typeof(string))
            {
                // A QuantifiedName is shown as its name alone, without the quantity, which
                // ConvertFrom puts back on the way in; any other non-null value falls back to
                // ToString.
                QuantifiedName qn = value as QuantifiedName;
                if (qn != null)
                {
                    result = qn.Name;
                }
                else
                {
                    result = value.ToString();
                }
            }
            else
            {
                result = base.ConvertTo(context, culture, value, destinationType);
            }
            return result;
        }
    }

    /// <summary>
    /// Stores information about a function in the AdvancedMath tool
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class FunctionDetails
    {
        /// <summary>
		/// The default category which is used if none is provided for a parameter.
		/// </summary>
		private const string s_defaultCategory = "Misc";

        /// <summary>
		/// The properties category which will group the event, channel and metric properties together
		/// </summary>
		private const string s_propertiesCategory = "Properties";


        /// <summary>
        /// Used for functions with no declared quantity; it passes Quantity.Unknown to the main
        /// constructor.
        /// </summary>
        public FunctionDetails(string name, MethodInfo methodInfo)
            : this(name, Quantity.Unknown, methodInfo)
        {
        }

        /// <summary>
        /// Creates new function details
        /// </summary>
        /// <param name="name">The name of the function</param>
        /// <param name="methodInfo">The method info for the function</param>
        public FunctionDetails(string name, Quantity quantity, MethodInfo methodInfo)
        {
            Name = name;
            Quantity = quantity;
            MethodInfo = methodInfo;
        }

        /// <summary>
        /// Gets the name of the function
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// MathDescription.SetFunction copies this quantity onto the description when it switches
        /// to this function.
        /// </summary>
        public Quantity Quantity { get; }

        /// <summary>
        /// Gets the method info for the function
        /// </summary>
        public MethodInfo MethodInfo { get; }

        /// <summary>
        /// This returns an object array containing the arguments and default values of all the 
        /// arguments required for this function
        /// </summary>
        /// <returns>The arguments and default values for the function</returns>
        public object[] DefaultObject()
        {
            // Defaults come in summary order, so for a method taking (DataSelection, double, bool)
            // and returning Channel the result is { 0.0, true, a new ChannelProperties }.
            List<ParameterSummary> parameterSummary = GetParameterSummary();
            List<object> defaultObject = new List<object>();

            foreach (ParameterSummary summary in parameterSummary)
            {
                defaultObject.Add(summary.DefaultValue);
            }

            return defaultObject.ToArray();
        }

        /// <summary>
        /// Gets a list of the parameter summarys needed by the function
        /// </summary>
        /// <returns>The list of the parameter summarys</returns>
        public List<ParameterSummary> GetParameterSummary()
        {
            List<ParameterSummary> summaries = new List<ParameterSummary>();

            // Reflection returns parameters in declaration order, which fixes the order of both
            // the summaries and the defaults array.
            ParameterInfo[] parameters = MethodInfo.GetParameters();
            if(parameters != null)
            {
                foreach(ParameterInfo parameter in parameters)
                {
                    // The data selection is supplied by the caller, so it is not listed
                    if(parameter.ParameterType != typeof(DataSelection))
                    {
                        // Start from the raw parameter name, an empty description and the default
                        // category; each attribute read below overrides its value only when
                        // present, and the first attribute of a kind wins.
                        string name = parameter.Name;
                        string description = string.Empty;
                        string category = s_defaultCategory;
                        TypeConverter typeConverter = null;

                        object defaultValue = null;

                        IEnumerable<ParameterDisplayNameAttribute> displayNameAttributes =
                            parameter.GetCustomAttributes(typeof(ParameterDisplayNameAttribute), true).OfType<ParameterDisplayNameAttribute>();
                        if (displayNameAttributes.Any())
                        {
                            name = displayNameAttributes.First().DisplayName;
                        }

                        IEnumerable<DescriptionAttribute> descriptionAttributes =
                            parameter.GetCustomAttributes(typeof(DescriptionAttribute), true).OfType<DescriptionAttribute>();
                        if (descriptionAttributes.Any())
                        {
                            description = descriptionAttributes.First().Description;
                        }

                        IEnumerable<CategoryAttribute> categoryAttributes =
                            parameter.GetCustomAttributes(typeof(CategoryAttribute), true).OfType<CategoryAttribute>();
                        if (categoryAttributes.Any())
                        {
                            category = categoryAttributes.First().Category;
                        }

                        // Defaults by type: empty string for string, 0.0 for double, 0 for int and
                        // true for bool; a type not handled here or in the Scalar branch keeps a
                        // null default and no converter.
                        if(parameter.ParameterType == typeof(string))
                        {
                            IEnumerable<EventSetParameterAttribute> eventSetAttrib =
                                parameter.GetCustomAttributes(typeof(EventSetParameterAttribute), true).OfType<EventSetParameterAttribute>();
                            // String parameters marked with the event set attribute get an
                            // EventSetTypeConverter; without the attribute they are edited as
                            // plain text.
                            if (eventSetAttrib.Any())
                            {
                                typeConverter = new EventSetTypeConverter();
                            }

                            defaultValue = string.Empty;
                        }
                        else if(parameter.ParameterType == typeof(double))
                        {
                            defaultValue = 0.0;
                        }
                        else if(parameter.ParameterType == typeof(int))
                        {
                            defaultValue = 0;
                        }
                        else if (parameter.ParameterType == typeof(bool))
                        {
                            defaultValue = true;
                        }
                        else if (parameter.ParameterType == typeof(QuantifiedName))
                        {
                            IEnumerable<ChannelParameterAttribute> channelAttrib =
                                parameter.GetCustomAttributes(typeof(ChannelParameterAttribute), true).OfType<ChannelParameterAttribute>();
                            // Only channel parameters carrying the attribute get a converter,
                            // built with the attribute's quantity so the offered names match it.
                            if (channelAttrib.Any())
                            {
                                typeConverter = new QuantifiedNameTypeConverter(channelAttrib.First().Quantity);
                            }

                            defaultValue = string.Empty;
                        }

                        // A Scalar parameter is edited as a ConstantWraper carrying the
                        // attribute's quantity, while the summary keeps the real parameter name;
                        // MathDescription.FullObject later calls GetConstant on the wrapper to get
                        // the value passed to the function.
                        if (parameter.ParameterType == typeof(Scalar))
                        {
                            IEnumerable<ScalarParameterAttribute> scalarAttrib =
                                parameter.GetCustomAttributes(typeof(ScalarParameterAttribute), true).OfType<ScalarParameterAttribute>();
                            // Without ScalarParameterAttribute a Scalar parameter gets no summary
                            // and therefore no slot in the defaults array.
                            if (scalarAttrib.Any())
                            {
                                defaultValue = new ConstantWraper
                                {
                                    Quantity = scalarAttrib.First().Quantity
                                };

                                summaries.Add(new ParameterSummary(parameter.Name, typeof(ConstantWraper), name, description, defaultValue, category));
                            }
                        }
                        else 
                        {
                            // The converter chosen above is passed on here; it stays null for
                            // types that were not given one.
                            summaries.Add(new ParameterSummary(parameter.Name, parameter.ParameterType, name, description, defaultValue, category, typeConverter));
                        }
                    }
                }

                // When added, these entries come after every argument entry;
                // MathDescription.FullObject drops these property objects before the call, leaving
                // only the real arguments in order.
                Type MethodReturnType = MethodInfo.ReturnType;
                if (MethodReturnType == typeof(Channel))
                {
                    //The return channel does not need a name!
                    summaries.Add(new ParameterSummary("ChannelProperties", typeof(ChannelProperties), "Channel", "Properties of the channel", new ChannelProperties(), s_propertiesCategory));
                }
                else if (MethodReturnType == typeof(Scalar))
                {
                    // A Scalar result gets two entries, one for the metric and one for its output
                    // channel, in that order.
                    summaries.Add(new ParameterSummary("MetricProperties", typeof(MetricProperties), "Metric", "Properties of the metric", new MetricProperties(), s_propertiesCategory));
                    summaries.Add(new ParameterSummary("MetricOutputChannelProperties", typeof(MetricOutputChannelProperties), "Output Channel", "Properties of the metric output channel", new MetricOutputChannelProperties(), s_propertiesCategory));
                }
                else if (MethodReturnType == typeof(EventSet))
                {
                    summaries.Add(new ParameterSummary("EventSetProperties", typeof(EventSetProperties), "Event", "Properties of the event", new EventSetProperties(), s_propertiesCategory));
                }
            }


            // The list is empty when every parameter is a DataSelection and the return type
            // matches none of the three cases above.
            return summaries;
        }
    }
}
