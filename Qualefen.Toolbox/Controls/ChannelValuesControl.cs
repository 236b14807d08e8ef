using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;
using Qualefen.Toolbox.Controls;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI;

namespace Qualefen.Toolbox.Controls
{
    [TemplatePart(Name = PART_TilePanel, Type = typeof(StackPanel))]
    [TemplatePart(Name = PART_ItemsControl, Type = typeof(ItemsControl))]
    public class ChannelValuesControl : ItemsControl, INotifyPropertyChanged
    {
        #region Properties

        // Items to include
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
                                                                                                typeof(ITaskSource),
                                                                                                typeof(ChannelValuesControl),
                                                                                                new FrameworkPropertyMetadata(OnSourceChanged));
        public ITaskSource Source
        {
            get { return (ITaskSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelValuesControl c = (ChannelValuesControl)d;
            c.OnSourceChanged();
        }

        /// <summary>
        /// Both the comparison hookup and the ComparisonModeManager depend on which interfaces
        /// Source implements. Both are taken again before the view models are rebuilt for the new
        /// source.
        /// </summary>
        private void OnSourceChanged()
        {
            // Hookup comparison task source
            this.HookupComparisonTaskSource();

            // Hookup the comparison mode manager
            this.ComparisonModeManager = this.Source as IComparisonModeManager;

            // Update the list of view models
            this.UpdateViewModels();
        }

        public static readonly DependencyProperty ChannelAliasResolverProperty = DependencyProperty.Register("ChannelAliasResolver",
                                                                                                typeof(ChannelAliasResolver),
                                                                                                typeof(ChannelValuesControl),
                                                                                                new FrameworkPropertyMetadata(OnChannelAliasResolverChanged));
        public ChannelAliasResolver ChannelAliasResolver
        {
            get { return GetValue(ChannelAliasResolverProperty) as ChannelAliasResolver; }
            set { SetValue(ChannelAliasResolverProperty, value); }
        }


        private static void OnChannelAliasResolverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelValuesControl c = (ChannelValuesControl)d;
            c.OnChannelAliasResolverChanged();
        }

        private void OnChannelAliasResolverChanged()
        {
            // Update the list of view models
            this.UpdateViewModels();
        }

        /// <summary>
        /// This is read-only from outside. Only OnSourceChanged sets it, through the key.
        /// </summary>
        public static readonly DependencyPropertyKey ComparisonModeManagerPropertyKey = DependencyProperty.RegisterReadOnly("ComparisonModeManager",
                                                                                                typeof(IComparisonModeManager),
                                                                                                typeof(ChannelValuesControl),
                                                                                                new FrameworkPropertyMetadata());
        public static readonly DependencyProperty ComparisonModeManagerProperty = ComparisonModeManagerPropertyKey.DependencyProperty;
        public IComparisonModeManager ComparisonModeManager
        {
            get { return (IComparisonModeManager)GetValue(ComparisonModeManagerProperty); }
            private set { SetValue(ComparisonModeManagerPropertyKey, value); }
        }

        // Items to include
        public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register("Channels",
                                                                                                typeof(ObservableStringCollection),
                                                                                                typeof(ChannelValuesControl),
                                                                                                new FrameworkPropertyMetadata(OnChannelsChanged));
        public ObservableStringCollection Channels
        {
            get { return (ObservableStringCollection)GetValue(ChannelsProperty); }
            set { SetValue(ChannelsProperty, value); }
        }

        private static void OnChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelValuesControl c = (ChannelValuesControl)d;
            c.OnChannelsChanged();
        }

        private void OnChannelsChanged()
        {
            // Update the list of view models
            this.UpdateViewModels();
        }

        public ObservableCollection<ChannelValueViewModel> ViewModels
        {
            get;
            private set;
        }

        /// <summary>
        /// Share of the width for one item. With no items, double division gives positive infinity
        /// rather than an exception.
        /// </summary>
        public double ProportionPerItem
        {
            get { return 1d / this.Items.Count; }
        }

        public double AvailableWidth
        {
            get
            {
                // Before the template is applied there is no inner items control, so the control's
                // own width is used.
                double width = m_itemsControl != null ? m_itemsControl.ActualWidth : this.ActualWidth;
                return width - 2d;
            }
        }

        #endregion Properties

        #region Fields

        private const String PART_ItemsControl = "PART_ItemsControl";
        private const String PART_TilePanel = "PART_TilePanel";

        #endregion Fields

        #region Constructors

        static ChannelValuesControl()
        {
            // Use the default style for this control type
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChannelValuesControl), new FrameworkPropertyMetadata(typeof(ChannelValuesControl)));
        }

        public ChannelValuesControl()
        {
            this.Loaded += new RoutedEventHandler(ChannelValuesControl_Loaded);
            this.Unloaded += new RoutedEventHandler(ChannelValuesControl_Unloaded);

            this.ViewModels = new ObservableCollection<ChannelValueViewModel>();
            // Items always mirror ViewModels, so Items.Count is the number of view models.
            this.ItemsSource = this.ViewModels;
        }

        #endregion Constructors

        #region Methods

        private ItemsControl m_itemsControl;
        private double m_valueDefaultFontSize;
        private double m_valueMinimumFontSize;
        public override void OnApplyTemplate()
        {
            // Call base
            base.OnApplyTemplate();

            // Hookup to the items control within the template
            m_itemsControl = (this.Template.FindName(PART_ItemsControl, this) as ItemsControl);

            // Pull out the default and minimum font size values from resources
            m_valueDefaultFontSize = (Double)Application.Current.Resources["DataValueDefaultFontSize"];
            m_valueMinimumFontSize = (Double)Application.Current.Resources["DataValueMinimumFontSize"];

            // Update the font size to maximize the amount of information displayed
            this.UpdateValueFontSize();
        }

        private StackPanel m_tilePanel;
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Call base
            base.OnRenderSizeChanged(sizeInfo);

            // Notify change in available width
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("AvailableWidth"));

            // Update the font size to maximize the amount of information displayed
            this.UpdateValueFontSize();
        }

        private void ChannelValuesControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Hookup comparison task source
            this.HookupComparisonTaskSource();

            // Update the front size now that we are loaded
            this.UpdateValueFontSize();
        }

        private void ChannelValuesControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Release the datum data selection
            UnhookDatumDataSelection();
        }

        private IComparisonTaskSource m_comparisonTaskSource;
        /// <summary>
        /// The old source is always unhooked first. This method runs on both Source changes and
        /// Loaded, and without the unhook the handler would be subscribed twice.
        /// </summary>
        private void HookupComparisonTaskSource()
        {
            // Ensure that we are disconnected
            this.UnhookComparisonTaskSource();

            // Get the comparison source
            m_comparisonTaskSource = this.Source as IComparisonTaskSource;
            if (m_comparisonTaskSource != null)
            {
                // Hookup to datum data selection change events
                m_comparisonTaskSource.DatumDataSelectionChanged += new EventHandler(m_comparisonTaskSource_DatumDataSelectionChanged);

                // Notify the datum data selection has been changed
                this.HookupDatumDataSelection();
            }
        }

        private void UnhookComparisonTaskSource()
        {
            if (m_comparisonTaskSource != null)
            {
                // Unhook from datum data selection change events
                m_comparisonTaskSource.DatumDataSelectionChanged -= new EventHandler(m_comparisonTaskSource_DatumDataSelectionChanged);

                // Release the datum data selection
                this.UnhookDatumDataSelection();

                // Ditch the comparison source
                m_comparisonTaskSource = null;
            }
        }

        private void m_comparisonTaskSource_DatumDataSelectionChanged(object sender, EventArgs e)
        {
            // Notify the datum data selection has been changed
            this.HookupDatumDataSelection();
        }

        private DataSelection m_datumDataSelection;
        /// <summary>
        /// A new datum selection replaces the old one, so the events of the old one are unhooked
        /// before the new one is taken.
        /// </summary>
        private void HookupDatumDataSelection()
        {
            // Release anything we have
            this.UnhookDatumDataSelection();

            // Get the datum data selection to use
            if (m_comparisonTaskSource != null)
            {
                m_datumDataSelection = m_comparisonTaskSource.DatumDataSelection;
                if (m_datumDataSelection != null)
                {
                    // Hookup to data selection cancel and change events
                    m_datumDataSelection.OutingChanged += new EventHandler(m_datumDataSelection_OutingChanged);
                    m_datumDataSelection.Terminating += new EventHandler(m_datumDataSelection_Terminating);
                }
            }
        }

        private void UnhookDatumDataSelection()
        {
            if (m_datumDataSelection != null)
            {
                // Unhook from data selection events
                m_datumDataSelection.Terminating -= new EventHandler(m_datumDataSelection_Terminating);
                m_datumDataSelection.OutingChanged -= new EventHandler(m_datumDataSelection_OutingChanged);

                // Ditch the data selection
                m_datumDataSelection = null;
            }
        }

        private void m_datumDataSelection_OutingChanged(object sender, EventArgs e)
        {
            // Update the value font size because the control will have been updated
            this.UpdateValueFontSize();
        }

        /// <summary>
        /// The selection is going away, so its events are dropped and the reference to it is
        /// released.
        /// </summary>
        private void m_datumDataSelection_Terminating(object sender, EventArgs e)
        {
            // Release the datum data selection
            this.UnhookDatumDataSelection();
        }

        private void UpdateValueFontSize()
        {
            // Get the tile panel
            var tilePanels = this.FindChildren<StackPanel>();
            // SingleOrDefault throws if more than one StackPanel in the tree is named
            // PART_TilePanel. With none, no sizing is done.
            m_tilePanel = tilePanels.SingleOrDefault(sp => sp.Name == PART_TilePanel);
            if (m_tilePanel != null)
            {
                // Iterate through all available 'ValueComparisionControls' within UI tree
                var valueComparisonControls = this.FindChildren<ValueComparisonControl>();
                if ((valueComparisonControls != null) && valueComparisonControls.Any())
                {
                    // Create clones of the controls for analysis
                    var clones = new List<ValueComparisonControl>();
                    foreach (var vcControl in valueComparisonControls)
                    {
                        // Make a clone
                        var clone = vcControl.Clone();
                        clone.Style = vcControl.Style;
                        clone.ComparisonMode = vcControl.ComparisonMode;

                        // Set the widest values on all control clones
                        var viewModel = vcControl.DataContext as ChannelValueViewModel;
                        clone.DataContext = viewModel;

                        // Set the widest strings for the clones
                        if (viewModel != null)
                        {
                            // Use the actual view model values
                            clone.CurrentValue = viewModel.WidestCurrentValue;
                            clone.DatumValue = viewModel.WidestDatumValue;
                            clone.DeltaValue = viewModel.WidestDeltaValue;
                        }
                        else
                        {
                            // Use the dummy values
                            clone.CurrentValue = "-0.0";
                            clone.DatumValue = "-0.0";
                            clone.DeltaValue = "(-0.0)";
                        }

                        // Add to the analysis list
                        clones.Add(clone);
                    }

                    // Get the first control
                    var firstControl = valueComparisonControls.First();

                    // Recalculate needed sizes
                    var itemsWidth = m_tilePanel.Orientation == Orientation.Horizontal
                                        ? (this.AvailableWidth / this.Items.Count)
                                        : this.AvailableWidth;

                    // Iterate the analysis controls to find the maximum font size
                    var curFontSize = m_valueDefaultFontSize;
                    // Each clone starts from the size the previous clone settled on, so the size
                    // only goes down. The result fits every clone, and all live controls then
                    // share that one size.
                    foreach (var controlClone in clones)
                        curFontSize = GetMaxAllowedFontSize(itemsWidth, curFontSize, controlClone);

                    // Update all the controls with the required font size
                    foreach (var vcControl in valueComparisonControls)
                    {
                        // Update the font size
                        vcControl.ValueFontSize = curFontSize;
                    }
                }
            }
        }
    
        /// <summary>
        /// Finds a font size for the clone that fits availableWidth, starting at maxAllowedFontSize
        /// and stepping down by 5. Each step measures again until the clone fits or the next size
        /// is below m_valueMinimumFontSize; that last size is returned without being measured. For
        /// example, with a start of 24 and a minimum of 10, sizes 24, 19 and 14 are measured, and
        /// if 14 is still too wide the result is 9.
        /// </summary>
        private double GetMaxAllowedFontSize(double availableWidth, Double maxAllowedFontSize, ValueComparisonControl clone)
        {
            // Set the analysis font size
            clone.ValueFontSize = maxAllowedFontSize;

            // Update the control
            clone.UpdateLayout();

            // Assess the control
            clone.Measure(new Size(Double.MaxValue, Double.MaxValue));

            // Does the control pass?
            if (clone.DesiredSize.Width > availableWidth)
            {
                // Update variables
                maxAllowedFontSize -= 5;
                if (maxAllowedFontSize >= m_valueMinimumFontSize)
                    maxAllowedFontSize = this.GetMaxAllowedFontSize(availableWidth, maxAllowedFontSize, clone);
            }

            // Return the size
            return maxAllowedFontSize;
        }

        /// <summary>
        /// The old view models are disposed before being removed, so every rebuild releases them.
        /// If any of Channels, Source or ChannelAliasResolver is null, the list stays empty.
        /// </summary>
        private void UpdateViewModels()
        {
            // Release the existing control models
            foreach (var viewModel in this.ViewModels)
                viewModel.Dispose();
            this.ViewModels.Clear();

            // Update view models
            if (this.Channels != null && this.Source != null && this.ChannelAliasResolver != null)
            {
                // Create a list of the view models
                var viewModels = new List<ChannelValueViewModel>();
                foreach (var channel in this.Channels)
                {
                    // Get the display properties
                    ChannelDisplayProperties displayProperties = this.ChannelAliasResolver[channel];
                    // Channels that the resolver gives no display properties for are left out, so
                    // there can be fewer view models than channels.
                    if (displayProperties != null)
                    {
                        // Add the view model to the list
                        viewModels.Add(new ChannelValueViewModel(this.Source, displayProperties));
                    }
                }

                // Update the view model
                if (viewModels.Any())
                    this.ViewModels.AddRange(viewModels);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Methods
    }
}
