/*
 * Edits one MathDescription, a named function with an array of parameters, for a channel, event or
 * metric view, and owns the Syncfusion PropertyGrid that shows those parameters. Setting Function
 * looks up the function's details in the AdvancedMathManager singleton and applies them to the
 * description. It then builds a DynamicProperties holding one parameter descriptor per display
 * name, which becomes the grid's SelectedObject. Apply reads the values back by display name into
 * the description's Parameters, unwrapping editor view models into the objects they carry. Grid
 * events fill UpdatedAttributeInfo, which decides which items are read-only or hidden, and a Name
 * change asks the owner for taken names before it accepts a value.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.AdvancedMath.BasicFuntionEditorPropertyModels;
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathPropertiesViewModels;
using Syncfusion.Windows.PropertyGrid;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    public class MathDescriptionViewModelItem : INotifyPropertyChanged, IDisposable, ICloneable
    {
        #region fields
        private string m_function;
        private string m_name;
        private string m_displayName;
        private string m_description;
        private bool m_isFunctionSelected;
        private object[] m_parameters;
        private BasicViewType m_viewType;
        /// <summary>
        /// Every constructor sets this from the singleton. It supplies the function lists and
        /// function details for the current view type.
        /// </summary>
        private readonly AdvancedMathManager m_advancedMathManager;
        private MathDescription m_mathDescriptionItem;
        private PropertyGrid m_propertyGridControl;
        private PropertyView m_propertyView;
        /// <summary>
        /// Whoever handles LatestNamesRequested fills this list, and the Name setter rejects any
        /// value found in it.
        /// </summary>
        public List<string> AllocatedNames { get; set; } = new List<string>();
        public List<MathDescription> MathDescriptions { get; set; } = new List<MathDescription>();
        public List<string> Functions { get; } = new List<string>();
        /// <summary>
        /// Starts as an empty instance, so the first Function assignment unsubscribes from and
        /// clears this object instead of dereferencing null.
        /// </summary>
        private DynamicProperties m_propertyGridDetails = new DynamicProperties();
        /// <summary>
        /// The grid item with this name is hidden unless an UpdatedAttributeInfo entry for it has
        /// Value false.
        /// </summary>
        private static string s_browsableAttributePropertyName = "Value";
        /// <summary>
        /// Per-property attribute overrides. The attribute-changed handler keeps at most one entry
        /// per PropertyName.
        /// </summary>
        private List<UpdatedAttributeInfo> m_updatedAttributeInfo = new List<UpdatedAttributeInfo>();
        /// <summary>
        /// Grid items with these names take their read-only state from a matching
        /// UpdatedAttributeInfo entry when one exists.
        /// </summary>
        private static List<string> s_readOnlyProperties = new List<string> { "Min", "Max", "DisplayMinimum", "DisplayMaximum", "ValidValueMinimum", "ValidValueMaximum" };

        #endregion
        #region ctors

        /// <summary>
        /// Leaves MathDescriptionItem null and Functions empty. Callers such as Clone must set the
        /// description before Function and must call PopulateFunctionsCombo themselves.
        /// </summary>
        public MathDescriptionViewModelItem(BasicViewType viewType)
        {
            m_viewType = viewType;
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            CreatePropertyGrid();
        }

        public MathDescriptionViewModelItem(BasicViewType viewType, string name)
        {
            m_viewType = viewType;
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            // The MathDescriptionItem setter copies the description's name into Name, which runs
            // the uniqueness check. In a new instance nothing can have subscribed to
            // LatestNamesRequested yet, so AllocatedNames is empty and the name is accepted.
            MathDescriptionItem = new MathDescription(name);
            Name = name;
            CreatePropertyGrid();
            PopulateFunctionsCombo();
        }

        public MathDescriptionViewModelItem(MathDescription mathDescription, BasicViewType viewType)
        {
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            MathDescriptionItem = mathDescription;
            m_viewType = viewType;
            // The grid must exist before Function is set, because the Function setter assigns
            // PropertyGridControl.SelectedObject.
            CreatePropertyGrid();
            // If the description's FunctionName is null, it equals the initial m_function. The
            // setter then returns early and no parameter grid is built.
            Function = MathDescriptionItem.FunctionName;
            PopulateFunctionsCombo();
        }

        #endregion
        #region event handlers
        /// <summary>
        /// Raised synchronously from the Name setter before AllocatedNames is checked, so a handler
        /// must fill that list in place.
        /// </summary>
        public event EventHandler LatestNamesRequested;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised when a name change is accepted, and relayed from the current DynamicProperties.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        #endregion
        #region public methods

        /// <summary>
        /// Update the parameter with latest values from parameter grid.
        /// </summary>
        public MathDescription Apply()
        {
            // Pairs Parameters[i] with ParameterSummary[i] by index, so both must be in the same
            // order and the summary must be at least as long. Each summary's display name must
            // also be a key in PropertyGridDetails.Values.
            for (int i = 0; i < MathDescriptionItem.Parameters.Length; i++)
            {
                object value = PropertyGridDetails.Values[MathDescriptionItem.ParameterSummary[i].DisplayName];
                // The first matching type wins. View-model wrappers are replaced by the model
                // object they expose, while strings, QuantifiedName and any other value are stored
                // as they are.
                if (value is string)
                {
                    MathDescriptionItem.Parameters[i] = value as String;
                }
                else if (value is QuantifiedName)
                {
                    MathDescriptionItem.Parameters[i] = value;
                }
                else if (value is ChannelPropertiesViewModel)
                {
                    MathDescriptionItem.Parameters[i] = (value as ChannelPropertiesViewModel).ChannelProperties;
                }
                else if (value is ConstantsPropertiesViewModel)
                {
                    MathDescriptionItem.Parameters[i] = (value as ConstantsPropertiesViewModel).ConstantWraper;
                }
                else if (value is EventSetPropertiesViewModel)
                {
                    MathDescriptionItem.Parameters[i] = (value as EventSetPropertiesViewModel).EventSetProperty;
                }
                else if (value is MetricOutputChannelPropertiesViewModel)
                {
                    MathDescriptionItem.Parameters[i] = (value as MetricOutputChannelPropertiesViewModel).MetricOutputChannelProperties;
                }
                else if (value is MetricPropertiesViewModel)
                {
                    MathDescriptionItem.Parameters[i] = (value as MetricPropertiesViewModel).MetricProperties;
                }
                else
                {
                    MathDescriptionItem.Parameters[i] = value;
                }
            }
            // Returns the same description instance it has just updated in place, not a copy.
            return MathDescriptionItem;
        }

        /// <summary>
        /// Populate the Functions Collection with the functions related on the view
        /// </summary>
        private void PopulateFunctionsCombo()
        {
            // Appends without clearing, so each call adds the whole list again. The constructors
            // that take a name or description, and Clone, each call it once per instance.
            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    foreach (string function in m_advancedMathManager.ChannelFunctions)
                    {
                        Functions.Add(function);
                    }
                    break;
                case BasicViewType.Events:
                    foreach (string function in m_advancedMathManager.EventFunctions)
                    {
                        Functions.Add(function);
                    }
                    break;
                case BasicViewType.Metrics:
                    foreach (string function in m_advancedMathManager.MetricFunctions)
                    {
                        Functions.Add(function);
                    }
                    break;
                default:
                    // Only the three known view types are supported. Any other value throws here
                    // and in GetFunctionDetails.
                    throw new NotSupportedException("Invalid view type");
            }
        }

        /// <summary>
        /// Set the function details
        /// </summary>
        private void SetFunctionDetail()
        {
            //set the function details
            MathDescriptionItem.SetFunction(GetFunctionDetails(Function));

            //get the parameters
            Parameters = MathDescriptionItem.Parameters;

            // generate the property grid
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
            List<ParameterSummary> parameterSummaryList = MathDescriptionItem.ParameterSummary;
            // A fresh DynamicProperties is built for every function change. The Function setter
            // has already detached the previous instance's refresh and dirty handlers.
            DynamicProperties dynamicProperties = new DynamicProperties();
            dynamicProperties.PropertyGridRefreshRequested += PropertyGridDetails_PropertyGridRefreshRequested;
            dynamicProperties.PropertyGridAttributeChanged += PropertyGridDetails_PropertyGridAttributeChanged;
            dynamicProperties.IsDirtyChanged += PropertyGridDetails_IsDirtyChanged;
            // The getter and setter lambdas read the Parameters property at call time. Grid edits
            // therefore write straight into the current array, which after the assignment above is
            // the description's own Parameters array.
            ParameterSummaryTypeDescriptor typeDescriptor = new ParameterSummaryTypeDescriptor(parameterSummaryList.ToArray(), (i => Parameters[i]), ((i, val) => Parameters[i] = val));
            int index = 0;
            foreach (ParameterSummary parameterSummary in parameterSummaryList)
            {
                // index++ numbers the descriptors in list order, so the first summary maps to
                // Parameters[0], the second to Parameters[1], and so on.
                ParameterSummaryPropertyDescriptor propertyDescriptor = new ParameterSummaryPropertyDescriptor(typeDescriptor, parameterSummary, index++);
                if (parameterSummary.TypeConverter != null)
                {
                    propertyDescriptor.OverrideConverter(parameterSummary.TypeConverter);
                }
                properties.Add(propertyDescriptor);
            }
            // Keys are display names and the first descriptor wins. If two parameters are both
            // shown as "Gain", only the one at the lower index is kept, and Apply reads that same
            // entry for both.
            for (int i = 0; i < properties.Count; i++)
            {
                if (!dynamicProperties.Values.ContainsKey(properties[i].DisplayName))
                {
                    dynamicProperties.Values.Add(properties[i].DisplayName, properties[i]);
                }
            }
            // This assignment raises PropertyChanged; the Function setter then hands the new
            // instance to the grid.
            PropertyGridDetails = dynamicProperties;
        }

        void PropertyGridDetails_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Upserts by PropertyName. A known name has its Value overwritten; otherwise the event
        /// argument object itself is stored in the list.
        /// </summary>
        void PropertyGridDetails_PropertyGridAttributeChanged(object sender, UpdatedAttributeInfo e)
        {
            bool isEntryAvailable = false;
            foreach (var item in this.UpdatedAttributeInfo)
            {
                if (item.PropertyName == e.PropertyName)
                {
                    item.Value = e.Value;
                    isEntryAvailable = true;
                    break;
                }
            }
            if (!isEntryAvailable)
            {
                this.UpdatedAttributeInfo.Add(e);
            }
        }

        /// <summary>
        /// Handler to expand the property items that show a toggle button
        /// </summary>
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Runs on every generator status change and checks every visible toggle button, so
            // items that can expand are shown expanded. Items whose button is missing or not
            // visible are left alone.
            foreach (PropertyViewItem item in PropertyGridControl.EnumChildrenOfType(typeof(PropertyViewItem)))
            {
                ToggleButton button = (ToggleButton)item.Template.FindName("ToggleButton", item);
                if (button != null)
                {
                    if (button.Visibility == Visibility.Visible)
                    {
                        button.IsChecked = true;
                    }
                }
            }
        }

        void PropertyGridControl_SelectedPropertyItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null or non-PropertyItem new value leaves the previous DisplayName and Description
            // in place.
            PropertyItem propertyItem = e.NewValue as PropertyItem;
            if (propertyItem != null)
            {
                this.DisplayName = propertyItem.DisplayName;
                this.Description = propertyItem.Description;
            }
        }

        /// <summary>
        /// Get the function description for the selected function
        /// </summary>
        private FunctionDetails GetFunctionDetails(string functionName)
        {
            // Picks the manager lookup that matches the view type and passes the function name on
            // unchanged, including null.
            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    return m_advancedMathManager.GetChannelFunction(functionName);
                case BasicViewType.Events:
                    return m_advancedMathManager.GetEventFunction(functionName);
                case BasicViewType.Metrics:
                    return m_advancedMathManager.GetMetricFunction(functionName);
                default:
                    throw new NotSupportedException("Invalid view type");
            }
        }

        /// <summary>
        /// Gets the names of the public instance properties of the object
        /// </summary>
        public static List<string> GetPropertyNames(object obj)
        {
            // Throws NullReferenceException for a null obj. The result includes inherited public
            // instance properties, including indexers.
            Type type = obj.GetType();
            PropertyInfo[] propInfo = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            List<string> propertyNames = new List<string>();
            foreach (PropertyInfo property in propInfo)
            {
                propertyNames.Add(property.Name);
            }
            return propertyNames;
        }

        void PropertyGridDetails_PropertyGridRefreshRequested(object sender, EventArgs e)
        {
            PropertyGridControl.RefreshPropertygrid();
        }

        void PropertyGridControl_AutoGeneratingPropertyGridItem(object sender, AutoGeneratingPropertyGridItemEventArgs e)
        {
            // Called for each generated item. QuantifiedName values are shown nested, and names in
            // s_readOnlyProperties take ReadOnly from their override, keeping the grid's default
            // when no override exists.
            PropertyItem item = e.OriginalSource as PropertyItem;
            if (item != null)
            {
                if (item.PropertyDescriptor.PropertyType == typeof(QuantifiedName))
                {
                    e.ExpandMode = PropertyExpandModes.NestedMode;
                }
                if (s_readOnlyProperties.Contains(item.Name))
                {
                    UpdatedAttributeInfo updateAttributeInfo = UpdatedAttributeInfo.Where(x => x.PropertyName == item.Name).FirstOrDefault();
                    if (updateAttributeInfo != null)
                    {
                        e.ReadOnly = updateAttributeInfo.Value;
                    }
                }
                // "Value" is hidden by default. With no override, Cancel is true; an override with
                // Value false shows the item, and Value true keeps it hidden.
                if (item.Name == s_browsableAttributePropertyName)
                {
                    UpdatedAttributeInfo updateAttributeInfo = UpdatedAttributeInfo.Where(x => x.PropertyName == item.Name).FirstOrDefault();
                    if (updateAttributeInfo != null)
                    {
                        e.Cancel = updateAttributeInfo.Value;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                // Description and category always come from the descriptor, so grouping, which
                // CreatePropertyGrid enables, follows each descriptor's Category.
                e.Description = item.PropertyDescriptor.Description;
                e.Category = item.PropertyDescriptor.Category;
            }
        }

        private void PropertyGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The inner PropertyView can only be found once the grid is loaded. It is kept so
            // Dispose can detach the StatusChanged handler.
            m_propertyView = ((PropertyGrid)sender).FindDescendant(typeof(PropertyView)) as PropertyView;
            if (m_propertyView != null)
            {
                m_propertyView.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            }
        }

        /// <summary>
        /// Builds the grid in code with search, buttons and description panel hidden, and with this
        /// object as DataContext. Dispose detaches the three handlers attached here.
        /// </summary>
        private void CreatePropertyGrid()
        {
            //create the property grid
            PropertyGridControl = new PropertyGrid()
            {
                PropertyExpandMode = PropertyExpandModes.FlatMode,
                SearchBoxVisibility = Visibility.Collapsed,
                ButtonPanelVisibility = Visibility.Collapsed,
                EnableGrouping = true,
                DescriptionPanelVisibility = Visibility.Collapsed,
                DataContext = this
            };
            PropertyGridControl.AutoGeneratingPropertyGridItem += PropertyGridControl_AutoGeneratingPropertyGridItem;
            PropertyGridControl.Loaded += new RoutedEventHandler(PropertyGridControl_Loaded);
            PropertyGridControl.SelectedPropertyItemChanged += PropertyGridControl_SelectedPropertyItemChanged;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region properties


        /// <summary>
        /// Mirrors the name of the selected grid item, as set by the selection handler; Description
        /// below does the same for its description.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set
            {
                if (m_displayName != value)
                {
                    m_displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                if (m_description != value)
                {
                    m_description = value;
                    OnPropertyChanged("Description");
                }
            }
        }


        /// <summary>
        /// Set/Get the Function
        /// </summary>
        public string Function
        {
            // Assigning the current value does nothing, so choosing the same function again keeps
            // the edited parameters. Otherwise the steps run in order: the old DynamicProperties
            // is detached and cleared, the new name is stored, SetFunctionDetail rebuilds the
            // grid, and then listeners and the grid are told. MathDescriptionItem and
            // PropertyGridControl must already be set. A null or empty value marks no function as
            // selected but still runs SetFunctionDetail.
            set
            {
                if (m_function != value)
                {
                    PropertyGridDetails.UnsubscribeEvents();
                    PropertyGridDetails.PropertyGridRefreshRequested -= PropertyGridDetails_PropertyGridRefreshRequested;
                    PropertyGridDetails.IsDirtyChanged -= PropertyGridDetails_IsDirtyChanged;
                    PropertyGridDetails.Values.Clear();
                    m_function = value;
                    IsFunctionSelected = !string.IsNullOrEmpty(value);
                    SetFunctionDetail();
                    OnPropertyChanged("Function");
                    OnPropertyChanged("PropertyGridDetails");
                    PropertyGridControl.SelectedObject = PropertyGridDetails;
                }
            }
            get
            {
                return m_function;
            }
        }

        public MathDescription MathDescriptionItem
        {
            set
            {
                // The null check sits inside the change test, so assigning null while the field is
                // still null does nothing instead of throwing.
                if (m_mathDescriptionItem != value)
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("MathDescriptionItem");
                    }
                    m_mathDescriptionItem = value;
                    // Keeps Name equal to the description's name. The Name setter may refuse a
                    // taken name, in which case the two differ.
                    if (m_mathDescriptionItem.Name != Name)
                    {
                        Name = m_mathDescriptionItem.Name;
                    }
                    OnPropertyChanged("MathDescriptionItem");
                }
            }
            get
            {
                return m_mathDescriptionItem;
            }
        }

        /// <summary>
        /// Asks the grid to expand the nested properties of the DynamicProperties object.
        /// </summary>
        [PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Expand)]
        public DynamicProperties PropertyGridDetails
        {
            set
            {
                if (m_propertyGridDetails != value)
                {
                    m_propertyGridDetails = value;
                    OnPropertyChanged("PropertyGridDetails");
                }
            }
            get
            {
                return m_propertyGridDetails;
            }
        }

        /// <summary>
        /// Changing the name first raises LatestNamesRequested so the owner can refresh
        /// AllocatedNames, and a name in that list is ignored without notice. Example: with
        /// AllocatedNames {"Ch1","Ch2"}, setting "Ch2" leaves Name unchanged. Setting "Ch3" stores
        /// it, writes it to MathDescriptionItem.Name, and reports it through IsDirtyChanged and
        /// PropertyChanged. Requires MathDescriptionItem to be set.
        /// </summary>
        public string Name
        {
            set
            {
                // request a list of unique names
                if (m_name != value)
                {
                    LatestNamesRequested?.Invoke(this, new EventArgs());

                    // ensure this is unique; then set
                    if (!AllocatedNames.Contains(value))
                    {
                        m_name = value;
                        this.MathDescriptionItem.Name = this.Name;
                        IsDirtyChanged?.Invoke(this, EventArgs.Empty);
                        OnPropertyChanged("Name");
                    }
                }
            }
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Get/Set the UpdatedAttributeInfo containing info about Properties attributes to be change for the PropertyItem
        /// </summary>
        public List<UpdatedAttributeInfo> UpdatedAttributeInfo
        {
            get
            {
                return m_updatedAttributeInfo;
            }
            set
            {
                // Clone replaces the list with its own copy.
                if (m_updatedAttributeInfo != value)
                {
                    m_updatedAttributeInfo = value;
                    OnPropertyChanged("UpdatedAttributeInfo");
                }
            }
        }

        /// <summary>
        /// Follows whether Function is non-empty; Clone copies it from the source.
        /// </summary>
        public bool IsFunctionSelected
        {
            set
            {
                if (m_isFunctionSelected != value)
                {
                    m_isFunctionSelected = value;
                    this.OnPropertyChanged("IsFunctionSelected");
                }
            }
            get
            {
                return m_isFunctionSelected;
            }
        }

        /// <summary>
        /// Keeps the raw array out of any property grid that reflects over this object; the grid
        /// edits it through PropertyGridDetails.
        /// </summary>
        [Browsable(false)]
        public object[] Parameters
        {
            set
            {
                if (m_parameters != value)
                {
                    m_parameters = value;
                    OnPropertyChanged("Parameters");
                }
            }
            get
            {
                return m_parameters;
            }
        }

        public PropertyGrid PropertyGridControl
        {
            set
            {
                if (m_propertyGridControl != value)
                {
                    m_propertyGridControl = value;
                    OnPropertyChanged("PropertyGridControl");
                }
            }
            get
            {
                return m_propertyGridControl;
            }
        }

        #endregion
        #region Dispose IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the DynamicProperties events, then the grid events, then the PropertyView
        /// handler, and finally drops both objects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                PropertyGridDetails.UnsubscribeEvents();
                PropertyGridDetails.PropertyGridRefreshRequested -= PropertyGridDetails_PropertyGridRefreshRequested;
                PropertyGridDetails.PropertyGridAttributeChanged -= PropertyGridDetails_PropertyGridAttributeChanged;
                PropertyGridDetails.IsDirtyChanged -= PropertyGridDetails_IsDirtyChanged;
                PropertyGridControl.AutoGeneratingPropertyGridItem -= PropertyGridControl_AutoGeneratingPropertyGridItem;
                PropertyGridControl.SelectedPropertyItemChanged -= PropertyGridControl_SelectedPropertyItemChanged;
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in CreatePropertyGrid.
                PropertyGridControl.Loaded -= new RoutedEventHandler(PropertyGridControl_Loaded);
                if (m_propertyView != null)
                {
                    m_propertyView.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
                    m_propertyView = null;
                }
                PropertyGridDetails = null;
                PropertyGridControl = null;
            }
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // The constructor that takes only a view type populates nothing. The steps below fill
            // the copy in a fixed order: parameters, description, attribute overrides, grid
            // properties, function, function list.
            MathDescriptionViewModelItem mathDescriptionViewModelItem = new MathDescriptionViewModelItem(this.m_viewType);

            //Clone parameters
            mathDescriptionViewModelItem.Parameters = GetParameters(this.Parameters);

            //clone MathDescriptionItem
            MathDescription mathDescription = new MathDescription(this.MathDescriptionItem.Name)
            {
                FunctionName = this.MathDescriptionItem.FunctionName,
                Parameters = GetParameters(this.MathDescriptionItem.Parameters),
                ParameterSummary = this.MathDescriptionItem.ParameterSummary,
                Quantity = this.MathDescriptionItem.Quantity,
            };
            // Assigning the description copies its name through the Name setter. The copy has no
            // LatestNamesRequested subscribers yet, so it accepts the same name as the source.
            mathDescriptionViewModelItem.MathDescriptionItem = mathDescription;

            //Clone the updatedAttributeInfoProperties
            mathDescriptionViewModelItem.UpdatedAttributeInfo = new List<UpdatedAttributeInfo>();
            // Entries are copied field by field, so later attribute changes on either item do not
            // reach the other.
            foreach (var item in this.UpdatedAttributeInfo)
            {
                mathDescriptionViewModelItem.UpdatedAttributeInfo.Add(new UpdatedAttributeInfo() { PropertyName = item.PropertyName, Value = item.Value });
            }

            //clone the dynamicProperties
            mathDescriptionViewModelItem.PropertyGridDetails = (DynamicProperties)this.PropertyGridDetails.Clone();
            // Hooks the copied DynamicProperties to the copy's handlers. When the source has a
            // Function, the Function assignment below detaches the refresh and dirty handlers,
            // clears this object and builds a new DynamicProperties from the copied description.
            mathDescriptionViewModelItem.PropertyGridDetails.PropertyGridAttributeChanged += mathDescriptionViewModelItem.PropertyGridDetails_PropertyGridAttributeChanged;
            mathDescriptionViewModelItem.PropertyGridDetails.PropertyGridRefreshRequested += mathDescriptionViewModelItem.PropertyGridDetails_PropertyGridRefreshRequested;
            mathDescriptionViewModelItem.PropertyGridDetails.IsDirtyChanged += mathDescriptionViewModelItem.PropertyGridDetails_IsDirtyChanged;

            // Clone Function Combo Property
            mathDescriptionViewModelItem.Function = this.Function;

            // Called once here because the constructor used above skips it.
            mathDescriptionViewModelItem.PopulateFunctionsCombo();

            mathDescriptionViewModelItem.IsFunctionSelected = this.IsFunctionSelected;
            #region clone math descriptions

            // Nested descriptions are copied the same way as MathDescriptionItem: parameters are
            // cloned, while ParameterSummary and Quantity are assigned as they are.
            foreach (var item in this.MathDescriptions)
            {
                MathDescription mathDesc = new MathDescription(item.Name)
                {
                    FunctionName = item.FunctionName,
                    Parameters = GetParameters(item.Parameters),
                    ParameterSummary = item.ParameterSummary,
                    Quantity = item.Quantity,
                };
                mathDescriptionViewModelItem.MathDescriptions.Add(mathDesc);
            }
            #endregion
            return mathDescriptionViewModelItem;
        }

        /// <summary>
        /// Returns null for null input. Otherwise it returns a new array of the same length in
        /// which ICloneable elements are cloned and all other elements, including nulls, are
        /// shared. Example: {"abc", 2.5, null} gives a new array holding the same string
        /// (String.Clone returns the same instance), the same boxed 2.5, and null.
        /// </summary>
        private object[] GetParameters(object[] parameters)
        {
            object[] oldParameters = parameters;
            object[] parametersToSet = null;
            if (oldParameters != null)
            {
                var psArrayLength = oldParameters.Length;
                parametersToSet = new object[psArrayLength];

                for (int i = 0; i < psArrayLength; i++)
                {
                    if (oldParameters[i] is ICloneable)
                    {
                        parametersToSet[i] = ((ICloneable)oldParameters[i]).Clone();
                    }
                    else
                    {
                        parametersToSet[i] = oldParameters[i];
                    }
                }
            }

            return parametersToSet;
        }

        #endregion
    }
}
