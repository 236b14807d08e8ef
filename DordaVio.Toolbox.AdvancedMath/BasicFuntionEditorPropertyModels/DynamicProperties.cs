/*
 * Presents a string-keyed dictionary to a property grid as if each entry were a property of this
 * object, by supplying its own property descriptors through ICustomTypeDescriptor. The
 * parameterless GetProperties turns ParameterSummaryPropertyDescriptor entries into
 * CustomPropertyDescriptor objects. For channel, metric, event-set, metric-output-channel and
 * constant types it also creates view models, subscribes to them and writes them back into the
 * dictionary. Events from those view models and from plain descriptors are re-raised through this
 * object's IsDirtyChanged, PropertyGridAttributeChanged and PropertyGridRefreshRequested events,
 * with the original sender kept. The built descriptor array is cached until Values is replaced.
 * UnsubscribeEvents detaches the handlers reachable from the current fields and cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using DordaVio.Toolbox.AdvancedMath.SyncfusionCustomEditors;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathPropertiesViewModels;
using System.Collections;
using System.Linq;
using DordaVio.Toolbox.AdvancedMath.Interfaces;

namespace DordaVio.Toolbox.AdvancedMath.BasicFuntionEditorPropertyModels
{
    [Editor(typeof(string), typeof(ComboBoxEditor))]
    [Editor(typeof(bool), typeof(ComboBoxEditor))]
    [Editor(typeof(QuantifiedName), typeof(ComboBoxEditor))]
    [Editor(typeof(ScalarAsChannelRegionMode), typeof(ComboBoxEditor))]
    public class DynamicProperties : ICustomTypeDescriptor, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Passed as the noCustomTypeDesc argument of TypeDescriptor, so the metadata calls below
        /// read the class's own metadata instead of calling back into this ICustomTypeDescriptor
        /// implementation, which would recurse.
        /// </summary>
        private const bool s_useBaselineAttributes = true;

        /// <summary>
        /// Holds the collection most recently returned by the parameterless GetProperties; nothing
        /// else reads it.
        /// </summary>
        private PropertyDescriptorCollection collection;
        /// <summary>
        /// Each view model field keeps the instance created by the latest GetProperties build for
        /// its type, so UnsubscribeEvents can detach from it; with two entries of one type, only
        /// the later one is kept.
        /// </summary>
        private ConstantsPropertiesViewModel m_constantsPropertiesViewModel;
        private MetricOutputChannelPropertiesViewModel m_metricOutputChannelPropertiesViewModel;
        private MetricPropertiesViewModel m_metricPropertiesViewModel;
        private EventSetPropertiesViewModel m_eventSetPropertiesViewModel;
        private ChannelPropertiesViewModel m_channelPropertiesViewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PropertyGridRefreshRequested;

        public event EventHandler<UpdatedAttributeInfo> PropertyGridAttributeChanged;

        public event EventHandler IsDirtyChanged;

        /// <summary>
        /// Before the first GetProperties build the values are expected to be
        /// ParameterSummaryPropertyDescriptor objects; the build replaces them with view models or
        /// plain values.
        /// </summary>
        private Dictionary<string, object> m_properties = new Dictionary<string, object>();

        [Browsable(true)]
        public Dictionary<string, object> Values
        {
            get { return m_properties; }
            // Replacing the dictionary drops the descriptors cached in m_props, so the next
            // GetProperties builds them and their view models from the new entries. The existing
            // view model subscriptions stay as they were.
            set
            {
                m_properties = value;
                m_props = null;

                 // Trigger PropertyChanged to notify listeners that the properties have changed
                 PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
            }
        }

        /// <summary>
        /// Copies only string values, sharing the reference because strings are immutable, and
        /// clones of ICloneable values; entries of any other type, and null entries, are left out
        /// of the clone. The clone starts with no cached descriptors.
        /// </summary>
        public object Clone()
        {
            DynamicProperties cloned = new DynamicProperties();

            foreach(var item in Values)
            {
                var stringValue = item.Value as string;

                if(stringValue != null)
                {
                    cloned.Values.Add(item.Key, stringValue);
                }
                else
                {
                    var iCloneable = item.Value as ICloneable;

                    if(iCloneable != null)
                    {
                        cloned.Values.Add(item.Key, iCloneable.Clone());
                    }
                }
            }

            // Only cloned constants, metric and channel view models are hooked, and only to
            // AttributeChanged; the handlers belong to this source object, so their attribute
            // changes are raised from this object's PropertyGridAttributeChanged, not from the
            // clone's. Dirty and refresh events of the clones are not hooked.
            foreach(var item in cloned.Values)
            {
                var attributeNotifyItem = item.Value as INotifyAttributeChanged;

                if (attributeNotifyItem != null)
                {
                    if(item.Value is ConstantsPropertiesViewModel)
                    {
                        attributeNotifyItem.AttributeChanged += m_constantsPropertiesViewModel_AttributeChanged;
                    }
                    else if (item.Value is MetricPropertiesViewModel)
                    {
                        attributeNotifyItem.AttributeChanged += m_metricPropertiesViewModel_AttributeChanged;
                    }
                    else if (item.Value is ChannelPropertiesViewModel)
                    {
                        attributeNotifyItem.AttributeChanged += m_channelPropertiesViewModel_AttributeChanged;
                    }
                }
            }


            return cloned;
        }

        /// <summary>
        /// Removes the handlers that GetProperties attached to the view models held in the fields
        /// and to the cached descriptors. It clears neither the fields nor m_props, so a later
        /// GetProperties call returns the cached array without subscribing again.
        /// </summary>
        public void UnsubscribeEvents()
        {
            if(m_constantsPropertiesViewModel !=null)
            {
                m_constantsPropertiesViewModel.PropertyGridRefreshRequested -= PropertiesViewModel_PropertyGridRefreshRequested;
                m_constantsPropertiesViewModel.AttributeChanged -= m_constantsPropertiesViewModel_AttributeChanged;
                m_constantsPropertiesViewModel.IsDirtyChanged -= m_constantsPropertiesViewModel_IsDirtyChanged;
            }

            if (m_metricPropertiesViewModel != null)
            {
                m_metricPropertiesViewModel.PropertyGridRefreshRequested -= PropertiesViewModel_PropertyGridRefreshRequested;
                m_metricPropertiesViewModel.AttributeChanged -= m_metricPropertiesViewModel_AttributeChanged;
                m_metricPropertiesViewModel.IsDirtyChanged -= m_metricPropertiesViewModel_IsDirtyChanged;
            }

            if (m_channelPropertiesViewModel != null)
            {
                m_channelPropertiesViewModel.PropertyGridRefreshRequested -= PropertiesViewModel_PropertyGridRefreshRequested;

                m_channelPropertiesViewModel.AttributeChanged -= m_channelPropertiesViewModel_AttributeChanged;
                m_channelPropertiesViewModel.IsDirtyChanged -= m_channelPropertiesViewModel_IsDirtyChanged;
            }

            // Event-set and metric-output-channel view models were given only an IsDirtyChanged
            // handler, so that is the only one removed here.
            if (m_eventSetPropertiesViewModel != null)
            {
               m_eventSetPropertiesViewModel.IsDirtyChanged -= m_eventSetPropertiesViewModel_IsDirtyChanged;
            }

            if (m_metricOutputChannelPropertiesViewModel != null)
            {
               m_metricOutputChannelPropertiesViewModel.IsDirtyChanged -= m_metricOutputChannelPropertiesViewModel_IsDirtyChanged;
            }

            // The cached array only contains CustomPropertyDescriptor objects, but only those from
            // the default branch of GetProperties had IsDirtyChanged handlers attached.
            if (m_props != null)
            {
                foreach(var property in m_props)
                {
                    var custom = property as CustomPropertyDescriptor;

                    if(custom != null)
                    {
                        custom.IsDirtyChanged -= customProperty_IsDirtyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// These metadata methods all defer to TypeDescriptor for this object's real type, so
        /// class-level attributes such as the Editor attributes above are what the grid sees.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, s_useBaselineAttributes);
        }
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, s_useBaselineAttributes);
        }
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, s_useBaselineAttributes);
        }
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, s_useBaselineAttributes);
        }
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, s_useBaselineAttributes);
        }
        public PropertyDescriptor GetDefaultProperty()
        {

            return TypeDescriptor.GetDefaultProperty(this, s_useBaselineAttributes);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, s_useBaselineAttributes);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, s_useBaselineAttributes);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, s_useBaselineAttributes);
        }

        /// <summary>
        /// Null means the descriptors have not been built for the current Values dictionary; the
        /// Values setter resets it to null.
        /// </summary>
        PropertyDescriptor[] m_props = null;
        /// <summary>
        /// The result is built once for each Values dictionary and cached in m_props. The first
        /// call turns each ParameterSummaryPropertyDescriptor entry into an editable value and
        /// writes it back into Values under the descriptor's DisplayName. The five special types become new view
        /// models, and anything else becomes the descriptor's current value. Null entries and
        /// entries that are not summary descriptors get no property.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            // Replacements are gathered here and written after the loop, because assigning into
            // Values while foreach enumerates it would throw InvalidOperationException.
            Dictionary<string, object> baseLineDictionarySettings = new Dictionary<string, object>();

            if (m_props == null)
            {
                ArrayList propList = new ArrayList();

                // associate each item in the dictionary with a property
                foreach (KeyValuePair<string, object> prop in Values)
                {
                    if(prop.Value != null)
                    {
                        var summaryPropertyDescriptor = prop.Value as ParameterSummaryPropertyDescriptor;

                        if (summaryPropertyDescriptor != null)
                        {
                            var propertyType = summaryPropertyDescriptor.PropertyType;


                            // The when-guards compare exact types, so a subclass of any of these
                            // five types falls through to the default branch.
                            switch (propertyType)
                            {
                                case Type type when type == typeof(ChannelProperties):
                                    
                                    // A new view model is created on every build and its events
                                    // are forwarded, so anything listening to this object hears
                                    // about changes made inside the nested editor.
                                    m_channelPropertiesViewModel = new ChannelPropertiesViewModel();
                                    m_channelPropertiesViewModel.AttributeChanged += m_channelPropertiesViewModel_AttributeChanged;
                                    m_channelPropertiesViewModel.IsDirtyChanged += m_channelPropertiesViewModel_IsDirtyChanged;

                                    // The summary descriptor is passed as its own component to
                                    // read the stored value, and the value is cast to the type
                                    // matched above.
                                    m_channelPropertiesViewModel.PopulateProperties((ChannelProperties)summaryPropertyDescriptor.GetValue(summaryPropertyDescriptor));
                                    m_channelPropertiesViewModel.PropertyGridRefreshRequested += PropertiesViewModel_PropertyGridRefreshRequested;

                                    // The view model is stored under the summary descriptor's
                                    // DisplayName, while the grid property is named by the
                                    // dictionary key; Dictionary.Add throws ArgumentException if
                                    // two summary descriptors share a DisplayName.
                                    baseLineDictionarySettings.Add(summaryPropertyDescriptor.DisplayName, m_channelPropertiesViewModel);
                                    // The property type is the view model type, so the grid edits
                                    // the view model rather than the underlying settings object;
                                    // description, converter and category are taken from the
                                    // summary descriptor.
                                    propList.Add(new CustomPropertyDescriptor(this, prop.Key, prop.Key, typeof(ViewModels.AdvancedMathPropertiesViewModels.ChannelPropertiesViewModel)
                                        , new Attribute[] { }, summaryPropertyDescriptor.Description, summaryPropertyDescriptor.Converter, summaryPropertyDescriptor.Category));
                                    break;
                                case Type type when type == typeof(MetricProperties):

                                    m_metricPropertiesViewModel = new MetricPropertiesViewModel();
                                    m_metricPropertiesViewModel.AttributeChanged += m_metricPropertiesViewModel_AttributeChanged;
                                    m_metricPropertiesViewModel.IsDirtyChanged += m_metricPropertiesViewModel_IsDirtyChanged;

                                    m_metricPropertiesViewModel.PopulateProperties((MetricProperties)summaryPropertyDescriptor.GetValue(summaryPropertyDescriptor));
                                    m_metricPropertiesViewModel.PropertyGridRefreshRequested += PropertiesViewModel_PropertyGridRefreshRequested;

                                    baseLineDictionarySettings.Add(summaryPropertyDescriptor.DisplayName, m_metricPropertiesViewModel);
                                    propList.Add(new CustomPropertyDescriptor(this, prop.Key, prop.Key, typeof(ViewModels.AdvancedMathPropertiesViewModels.MetricPropertiesViewModel)
                                        , new Attribute[] { }, summaryPropertyDescriptor.Description, summaryPropertyDescriptor.Converter, summaryPropertyDescriptor.Category));
                                    break;
                                case Type type when type == typeof(EventSetProperties):

                                    // Event-set and metric-output-channel view models get only an
                                    // IsDirtyChanged handler; they raise no forwarded attribute or
                                    // refresh events.
                                    m_eventSetPropertiesViewModel = new EventSetPropertiesViewModel();
                                    m_eventSetPropertiesViewModel.IsDirtyChanged += m_eventSetPropertiesViewModel_IsDirtyChanged;
                                    m_eventSetPropertiesViewModel.PopulateProperties((EventSetProperties)summaryPropertyDescriptor.GetValue(summaryPropertyDescriptor));

                                    baseLineDictionarySettings.Add(summaryPropertyDescriptor.DisplayName, m_eventSetPropertiesViewModel);
                                    propList.Add(new CustomPropertyDescriptor(this, prop.Key, prop.Key, typeof(ViewModels.AdvancedMathPropertiesViewModels.EventSetPropertiesViewModel)
                                        , new Attribute[] { }, summaryPropertyDescriptor.Description, summaryPropertyDescriptor.Converter, summaryPropertyDescriptor.Category));
                                    break;
                                case Type type when type == typeof(MetricOutputChannelProperties):

                                    m_metricOutputChannelPropertiesViewModel = new MetricOutputChannelPropertiesViewModel();
                                    m_metricOutputChannelPropertiesViewModel.IsDirtyChanged += m_metricOutputChannelPropertiesViewModel_IsDirtyChanged;
                                    m_metricOutputChannelPropertiesViewModel.PopulateProperties((MetricOutputChannelProperties)summaryPropertyDescriptor.GetValue(summaryPropertyDescriptor));

                                    baseLineDictionarySettings.Add(summaryPropertyDescriptor.DisplayName, m_metricOutputChannelPropertiesViewModel);
                                    propList.Add(new CustomPropertyDescriptor(this, prop.Key, prop.Key, typeof(ViewModels.AdvancedMathPropertiesViewModels.MetricOutputChannelPropertiesViewModel)
                                        , new Attribute[] { }, summaryPropertyDescriptor.Description, summaryPropertyDescriptor.Converter, summaryPropertyDescriptor.Category));
                                    break;
                                case Type type when type == typeof(ConstantWraper):

                                    m_constantsPropertiesViewModel = new ConstantsPropertiesViewModel();
                                    m_constantsPropertiesViewModel.AttributeChanged += m_constantsPropertiesViewModel_AttributeChanged;
                                    m_constantsPropertiesViewModel.IsDirtyChanged += m_constantsPropertiesViewModel_IsDirtyChanged;

                                    m_constantsPropertiesViewModel.PopulateProperties((ConstantWraper)summaryPropertyDescriptor.GetValue(summaryPropertyDescriptor));
                                    m_constantsPropertiesViewModel.PropertyGridRefreshRequested += PropertiesViewModel_PropertyGridRefreshRequested;

                                    baseLineDictionarySettings.Add(summaryPropertyDescriptor.DisplayName, m_constantsPropertiesViewModel);
                                    propList.Add(new CustomPropertyDescriptor(this, prop.Key, prop.Key, typeof(ViewModels.AdvancedMathPropertiesViewModels.ConstantsPropertiesViewModel)
                                        , new Attribute[] { }, summaryPropertyDescriptor.Description, summaryPropertyDescriptor.Converter, summaryPropertyDescriptor.Category));
                                    break;
                                default:

                                    // Other types store the descriptor's current value directly
                                    // and keep the summary descriptor's own PropertyType.
                                    baseLineDictionarySettings.Add(summaryPropertyDescriptor.DisplayName, summaryPropertyDescriptor.GetValue(summaryPropertyDescriptor));
                                    var customProperty = new CustomPropertyDescriptor(this, prop.Key, prop.Key, summaryPropertyDescriptor.PropertyType
                                        , new Attribute[] { }, summaryPropertyDescriptor.Description, summaryPropertyDescriptor.Converter, summaryPropertyDescriptor.Category);

                                    // Only these plain-value descriptors report dirtiness
                                    // themselves; view model entries report it through their view
                                    // model.
                                    customProperty.IsDirtyChanged += customProperty_IsDirtyChanged;

                                    propList.Add(customProperty);
                                    break;
                            }
                        }
                    }
                }

                // Example: an entry keyed "Gain" whose summary descriptor has DisplayName "Gain",
                // type double and value 2.5 ends as Values["Gain"] = 2.5. If the DisplayName were
                // "Gain (dB)", a new key would be added and "Gain" would keep the summary
                // descriptor.
                foreach (var baseLine in baseLineDictionarySettings)
                {
                    Values[baseLine.Key] = baseLine.Value;
                }
                
                // ArrayList.ToArray with an element type returns a typed array, which is then cast
                // back to PropertyDescriptor[].
                m_props = (PropertyDescriptor[])propList.ToArray(typeof(PropertyDescriptor));
            }

            // A new collection wraps the cached array on each call, so callers share the same
            // descriptor objects between calls.
            collection = new PropertyDescriptorCollection(m_props);

            return collection;

        }

        /// <summary>
        /// Each forwarder passes the original sender on, so listeners receive the view model or
        /// descriptor that changed, not this object.
        /// </summary>
        private void customProperty_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(sender, e);
        }     

        private void m_constantsPropertiesViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(sender, e);
        }

        private void m_metricOutputChannelPropertiesViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(sender, e);
        }

        private void m_eventSetPropertiesViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(sender, e);
        }

        private void m_metricPropertiesViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(sender, e);
        }

        private void m_channelPropertiesViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Attribute changes come only from the channel, constants and metric view models, which
        /// are the three types subscribed to AttributeChanged.
        /// </summary>
        private void m_channelPropertiesViewModel_AttributeChanged(object sender, UpdatedAttributeInfo e)
        {
            PropertyGridAttributeChanged?.Invoke(sender, e);
        }

        private void m_constantsPropertiesViewModel_AttributeChanged(object sender, UpdatedAttributeInfo e)
        {
            PropertyGridAttributeChanged?.Invoke(sender, e);
        }

        private void m_metricPropertiesViewModel_AttributeChanged(object sender, UpdatedAttributeInfo e)
        {
            PropertyGridAttributeChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Shared by the channel, metric and constants view models, all of which can ask the grid
        /// to redraw.
        /// </summary>
        private void PropertiesViewModel_PropertyGridRefreshRequested(object sender, EventArgs e)
        {
            PropertyGridRefreshRequested?.Invoke(sender, e);
        }



        /// <summary>
        /// Unlike the parameterless overload, this ignores the filter attributes and is rebuilt on
        /// every call. It also gives no description, converter or category and hooks no dirty
        /// events. Null values get no property, because the runtime type becomes the property
        /// type.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // After the parameterless overload has run, Values holds view models and plain values,
            // so the descriptors built here take those runtime types, including the view model
            // types.
            ArrayList propList = new ArrayList();


            // Iterate the values
            foreach (KeyValuePair<string, object> prop in this.Values)
            {
                if (prop.Value == null)
                {
                    continue;
                }

                // Create a new property descriptor for the value and add it to the list
                propList.Add(new CustomPropertyDescriptor(this, prop.Key, prop.Key, prop.Value.GetType(), new Attribute[] { }, string.Empty, null, null));
            }

            // return the property descriptor collection
            PropertyDescriptor[] pd;
            pd = (PropertyDescriptor[])propList.ToArray(typeof(PropertyDescriptor));
            return new PropertyDescriptorCollection(pd);
        }

        /// <summary>
        /// The same object is returned for every descriptor, so the grid treats this object as the
        /// component behind each property.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }
}
