/*
 * Shows the current colour values of one channel as a column, with one cell for each data
 * selection item. A change of ChannelName, DataSelectionItemViewModels or ChannelPropertyFactory
 * rebuilds one ChannelViewModel per item in RefreshChannelViewModels, gives each one a cursor time
 * and marks the column dirty. The channel's database display colour is read from the property
 * factory when the name or factory changes, and when the factory reports a change for this
 * channel's key. Task cursor events reach the base handling only while m_shouldRespondToCursor is
 * set, and subscriptions to each item's real-time and paused events keep that flag current. Each
 * cell's background is bound to its view model's Value through a uint-to-brush converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Converters;
using DordaVio.Toolbox.Displays.Colour.ViewModels;

namespace DordaVio.Toolbox.Displays.Colour.Controls
{
    /// <summary>
    /// Control that displays a column with cells containing the current values of a single channel
    /// Each cell corresponds to a single data selection item
    /// </summary>
    public class ColourDisplayChannelColumnControl : ColourDisplayColumnControlBase
    {
        /// <summary>
        /// Black is the default until a channel name and a property factory are both present to
        /// supply the database colour.
        /// </summary>
        private Brush m_channelDatabaseColour = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)); // Black
        /// <summary>
        /// Holds the collection that handlers were last attached to. When the dependency property
        /// callback runs, GetValue already returns the new collection, so this copy is the only way
        /// to detach from the old items.
        /// </summary>
        private IEnumerable<DataSelectionItemViewModel> m_dataSelectionItemViewModels = new List<DataSelectionItemViewModel>();
        /// <summary>
        /// Starts false and changes only in UpdateShouldRespondToCursor, so cursor events are
        /// ignored until DataSelectionItemViewModels is first changed.
        /// </summary>
        private bool m_shouldRespondToCursor;

        /// <summary>
        /// One converter instance is shared by every cell template this class creates.
        /// </summary>
        private static readonly UInt32ToSolidColorBrushConverter s_uint32ToSolidColorBrushConverter;
        /// <summary>
        /// Display name of the standard database display colour property, used as the key for
        /// GetPropertyValue.
        /// </summary>
        private static readonly string s_colour;
        /// <summary>
        /// These theme resource keys are applied with SetResourceReference, so the tooltips pick up
        /// theme changes while they are shown.
        /// </summary>
        private const string s_themeForegroundBrush = "ThemeForegroundBrush";
        private const string s_themeBackgroundBrush = "ThemeBackgroundBrush";
        private const string s_themeBorderBrush = "ThemeBorderBrush";

        static ColourDisplayChannelColumnControl()
        {
            // The readonly dependency property fields are assigned here instead of in their
            // declarations, together with the rest of the static setup.
            ChannelNameProperty = DependencyProperty.Register("ChannelName", typeof(QuantifiedName), typeof(ColourDisplayChannelColumnControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnChannelNameChanged)));
            DataSelectionItemViewModelsProperty = DependencyProperty.Register("DataSelectionItemViewModels", typeof(IEnumerable<DataSelectionItemViewModel>), typeof(ColourDisplayChannelColumnControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDataSelectionItemViewModelsChanged)));

            s_uint32ToSolidColorBrushConverter = new UInt32ToSolidColorBrushConverter();

            // Points WPF's default style lookup at a style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColourDisplayChannelColumnControl), new FrameworkPropertyMetadata(typeof(ColourDisplayChannelColumnControl)));
            s_colour = DordaVio.DataAnalysis.ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DatabaseDisplayColour);
        }

        /// <summary>
        /// Constructs an instance of the ColourDisplayChannelColumnControl class.
        /// </summary>
        public ColourDisplayChannelColumnControl()
            : base()
        {
        }

        /// <summary>
        /// Colour represented in brush form
        /// </summary>
        public Brush ChannelDatabaseColour
        {
            get { return m_channelDatabaseColour; }

            set
            {
                // The comparison is by reference, so a new brush with the same colour still raises
                // a change.
                if(m_channelDatabaseColour != value)
                {
                    m_channelDatabaseColour = value;
                    OnPropertyChanged("ChannelDatabaseColour");
                }
            }
        }

        /// <summary>
        /// Identifies <see cref="ChannelName" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChannelNameProperty;
        /// <summary>
        /// Gets or sets the name of the channel for this column
        /// </summary>
        public QuantifiedName ChannelName
        {
            get { return GetValue(ChannelNameProperty) as QuantifiedName; }
            set { SetValue(ChannelNameProperty, value); }
        }
        private static void OnChannelNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ColourDisplayChannelColumnControl).OnChannelNameChanged();
        }
        private void OnChannelNameChanged()
        {
            // If the name or the factory is null, the previous colour stays as it is, but the view
            // models are still rebuilt below. The rebuild then produces an empty list.
            if(ChannelName != null && ChannelPropertyFactory != null)
            {
                // The property value is unboxed to System.Drawing.Color, so any other stored type
                // throws InvalidCastException.
                ChannelDatabaseColour = ColourDisplayColumnControlBase.ColorToBrush((System.Drawing.Color)ChannelPropertyFactory[ChannelName].GetPropertyValue(s_colour));
            }

            RefreshChannelViewModels();
        }

        /// <summary>
        /// Identifies <see cref="DataSelectionItemViewModels" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataSelectionItemViewModelsProperty;
        /// <summary>
        /// Gets or sets a list of the DataSelectionItemViewModels that each correspond to a single row in the column
        /// </summary>
        public IEnumerable<DataSelectionItemViewModel> DataSelectionItemViewModels
        {
            get { return GetValue(DataSelectionItemViewModelsProperty) as IEnumerable<DataSelectionItemViewModel>; }
            set { SetValue(DataSelectionItemViewModelsProperty, value); }
        }
        private static void OnDataSelectionItemViewModelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ColourDisplayChannelColumnControl).OnDataSelectionItemViewModelsChanged();
        }
        private void OnDataSelectionItemViewModelsChanged()
        {
            // Handlers are detached from the old items first, so items that are no longer shown
            // stop calling into this control.
            if(m_dataSelectionItemViewModels != null)
            {
                foreach(DataSelectionItemViewModel vm in m_dataSelectionItemViewModels)
                {
                    vm.DataSelectionItem.StartTimeChanged -= this.dataSelectionItemViewModel_DataSelectionItem_StartTimeChanged;
                    vm.DataSelectionItem.EndTimeChanged -= this.dataSelectionItemViewModel_DataSelectionItem_EndTimeChanged;
                    vm.DataSelectionItem.IsRealTimeChanged -= this.dataSelectionItemViewModel_DataSelectionItem_IsRealTimeChanged;
                    vm.DataSelectionItem.IsPausedChanged -= this.dataSelectionItemViewModel_DataSelectionItem_IsPausedChanged;
                }
            }

            // The new collection is copied to the field before the handlers are attached, so the
            // next change can detach from exactly these items.
            m_dataSelectionItemViewModels = DataSelectionItemViewModels;

            if(m_dataSelectionItemViewModels != null)
            {
                foreach(DataSelectionItemViewModel vm in m_dataSelectionItemViewModels)
                {
                    vm.DataSelectionItem.StartTimeChanged += this.dataSelectionItemViewModel_DataSelectionItem_StartTimeChanged;
                    vm.DataSelectionItem.EndTimeChanged += this.dataSelectionItemViewModel_DataSelectionItem_EndTimeChanged;
                    vm.DataSelectionItem.IsRealTimeChanged += this.dataSelectionItemViewModel_DataSelectionItem_IsRealTimeChanged;
                    vm.DataSelectionItem.IsPausedChanged += this.dataSelectionItemViewModel_DataSelectionItem_IsPausedChanged;
                }
            }

            // The flag is recomputed for the new set of items before the column is rebuilt.
            UpdateShouldRespondToCursor();
            RefreshChannelViewModels();
        }

        /// <summary>
        /// Called when the <see cref="ChannelPropertyFactory" /> changes
        /// </summary>
        /// <param name="oldValue">the old value</param>
        /// <param name="newValue">the new value</param>
        protected override void OnChannelPropertyFactoryChanged(ChannelPropertyFactory oldValue, ChannelPropertyFactory newValue)
        {
            // The two factory subscriptions move from the old factory to the new one, so events
            // from a replaced factory are no longer handled.
            if(oldValue != null)
            {
                oldValue.Changed -= this.ChannelPropertyFactory_PropertySetChanged;
                oldValue.PropertyChanged -= this.ChannelPropertyFactory_PropertyChanged;
            }

            if(newValue != null)
            {
                newValue.Changed += this.ChannelPropertyFactory_PropertySetChanged;
                newValue.PropertyChanged += this.ChannelPropertyFactory_PropertyChanged;
            }

            // Reads the colour again and rebuilds the view models against the new factory.
            this.OnChannelNameChanged();
        }

        private void ChannelPropertyFactory_PropertySetChanged(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            // Changes for other channels are ignored. A matching change updates only the colour;
            // the view models are not rebuilt.
            if(ChannelName == e.Key && ChannelPropertyFactory != null)
            {
                ChannelDatabaseColour = ColourDisplayColumnControlBase.ColorToBrush((System.Drawing.Color)ChannelPropertyFactory[e.Key].GetPropertyValue(s_colour));
            }
        }

        /// <summary>
        /// Any property change on the factory rebuilds every view model in the column.
        /// </summary>
        private void ChannelPropertyFactory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshChannelViewModels();
        }

        private void dataSelectionItemViewModel_DataSelectionItem_IsPausedChanged(object sender, EventArgs e)
        {
            UpdateShouldRespondToCursor();
        }

        private void dataSelectionItemViewModel_DataSelectionItem_IsRealTimeChanged(object sender, EventArgs e)
        {
            UpdateShouldRespondToCursor();
        }

        private void UpdateShouldRespondToCursor()
        {
            if(m_dataSelectionItemViewModels != null)
            {
                // True when at least one item is historic or paused. For example, one live running
                // item plus one historic item gives true, all live running items give false, and
                // an empty collection gives false.
                m_shouldRespondToCursor = m_dataSelectionItemViewModels.Any((d) => { return !d.DataSelectionItem.IsRealTime || d.DataSelectionItem.IsPaused; });
            }
            else
            {
                // A null collection lets cursor events through.
                m_shouldRespondToCursor = true;
            }
        }

        /// <summary>
        /// Called when <see cref="ColourDisplayGridControlBase.Task" /> raises a <see cref="ITask.CursorTimeChanged" /> event
        /// </summary>
        protected override void m_task_CursorTimeChanged(object sender, EventArgs e)
        {
            // When every item is live and running, cursor moves skip the base handling, because
            // those cells follow each item's end time instead.
            if(m_shouldRespondToCursor)
            {
                base.m_task_CursorTimeChanged(sender, e);
            }
        }

        /// <summary>
        /// Called to update the channel view model values when the cursor time changes
        /// </summary>
        protected override void UpdateChannelViewModelValues()
        {
            // Without a task or a channel name, the cells keep their last values.
            if(Task != null && ChannelName != null)
            {
                foreach(ChannelViewModel vm in ChannelViewModels)
                {
                    // A live, unpaused item uses its EndTime. Otherwise the task cursor is an
                    // offset from the item's start: a StartTime of 1000 and a Cursor of 250 give
                    // 1250.
                    long cursorTime = (vm.DataSelectionItem.IsRealTime && !vm.DataSelectionItem.IsPaused) ? vm.DataSelectionItem.EndTime : vm.DataSelectionItem.StartTime + Task.Cursor;
                    vm.UpdateCursorTime(cursorTime);
                }
            }
        }

        private void RefreshChannelViewModels()
        {
            // CleanUpViewModels runs before the list is replaced.
            CleanUpViewModels();

            List<ChannelViewModel> channelViewModels = new List<ChannelViewModel>();

            // If any of the three inputs is missing, the column is given an empty list of view
            // models.
            if(ChannelName != null && m_dataSelectionItemViewModels != null && ChannelPropertyFactory != null)
            {
                foreach(DataSelectionItemViewModel vm in m_dataSelectionItemViewModels)
                {
                    ChannelViewModel cvm = new ChannelViewModel(vm.DataSelectionItem, ChannelName);
                    // Each new view model reports data changes through
                    // ChannelViewModel_ChannelDataChanged.
                    cvm.ChannelDataChanged += ChannelViewModel_ChannelDataChanged;
                    channelViewModels.Add(cvm);
                }
            }

            // The order matters: the new list is set first, then seeded with the current cursor
            // time, then the column is marked dirty so it is redrawn with those values.
            ChannelViewModels = channelViewModels;
            UpdateChannelViewModelValues();
            SetDirty(DirtyFlags.Column);
        }

        /// <summary>
        /// Called when creating a data template for the cells in this column
        /// </summary>
        /// <param name="width">the width of the cell</param>
        /// <returns></returns>
        protected override DataTemplate CreateCellTemplate(double width)
        {
            // Each cell's background follows its view model's Value, turned into a brush by the
            // shared converter. The binding is one-way because cells never write back.
            Binding valueBinding = new Binding("Value") { Mode = BindingMode.OneWay, Converter = s_uint32ToSolidColorBrushConverter, };

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(Grid));
            panel.SetValue(Grid.BackgroundProperty, valueBinding);
            // Every cell has a fixed height of 17.
            panel.SetValue(Grid.HeightProperty, 17.0);

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));

            // Source is this control, not the cell's data context, so all cells share the column's
            // GridBrush.
            Binding borderBrushBinding = new Binding("GridBrush") { Source = this };
            border.SetBinding(Border.BorderBrushProperty, borderBrushBinding);

            // Only the right and bottom edges are drawn, so neighbouring cells share single grid
            // lines.
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 1));
            border.SetValue(Border.PaddingProperty, new Thickness(4, 0, 4, 0));
            border.SetValue(Border.MinWidthProperty, width);
            border.SetValue(Border.SnapsToDevicePixelsProperty, true);

            // When the channel name is not shown, the tooltip carries it. The data selection name
            // is added unless the outing text is already visible.
            if(!ShowChannelName)
            {
                FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));

                FrameworkElementFactory channelName = new FrameworkElementFactory(typeof(TextBlock));
                // The name is fixed when the template is built, so a template made before the name
                // changes keeps the old text. A null name leaves the text empty.
                channelName.SetValue(TextBlock.TextProperty, ChannelName?.Name);
                channelName.SetValue(TextBlock.MarginProperty, new Thickness(3, 0, 3, 0));
                channelName.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                channelName.SetResourceReference(TextBlock.ForegroundProperty, s_themeForegroundBrush);

                stackPanel.AppendChild(channelName);

                // The data selection name is added unless both ShowOuting and ShowOutingText are
                // true.
                if(!ShowOuting || !ShowOutingText)
                {
                    FrameworkElementFactory dataSelectionName = new FrameworkElementFactory(typeof(TextBlock));
                    // Binds to DataSelectionName on the cell's data context, which is the row's
                    // ChannelViewModel.
                    Binding dataSelectionNameTranslation = new Binding("DataSelectionName");
                    dataSelectionName.SetBinding(TextBlock.TextProperty, dataSelectionNameTranslation);
                    dataSelectionName.SetValue(TextBlock.MarginProperty, new Thickness(3, 0, 3, 0));
                    dataSelectionName.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                    dataSelectionName.SetResourceReference(TextBlock.ForegroundProperty, s_themeForegroundBrush);

                    stackPanel.AppendChild(dataSelectionName);
                }
                
                FrameworkElementFactory tipFactoryBorder = new FrameworkElementFactory(typeof(Border));
                tipFactoryBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
                tipFactoryBorder.SetResourceReference(Border.BackgroundProperty, s_themeBackgroundBrush);
                tipFactoryBorder.SetResourceReference(Border.BorderBrushProperty, s_themeBorderBrush);
                tipFactoryBorder.AppendChild(stackPanel);

                // The control template replaces the tooltip's default chrome with a themed border
                // around the content.
                ControlTemplate tipFactoryTemplate = new ControlTemplate(typeof(ToolTip)) { VisualTree = tipFactoryBorder };

                ToolTip toolTip = new ToolTip() { Template = tipFactoryTemplate };

                border.SetValue(Border.ToolTipProperty, toolTip);
            }
            else if(!ShowOuting || !ShowOutingText)
            {
                FrameworkElementFactory dataSelectionName = new FrameworkElementFactory(typeof(TextBlock));
                Binding dataSelectionNameTranslation = new Binding("DataSelectionName");
                dataSelectionName.SetBinding(TextBlock.TextProperty, dataSelectionNameTranslation);
                dataSelectionName.SetValue(TextBlock.MarginProperty, new Thickness(3, 0, 3, 0));
                dataSelectionName.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                dataSelectionName.SetResourceReference(TextBlock.ForegroundProperty, s_themeForegroundBrush);

                FrameworkElementFactory tipFactoryBorder = new FrameworkElementFactory(typeof(Border));
                tipFactoryBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
                tipFactoryBorder.SetResourceReference(Border.BackgroundProperty, s_themeBackgroundBrush);
                tipFactoryBorder.SetResourceReference(Border.BorderBrushProperty, s_themeBorderBrush);
                tipFactoryBorder.AppendChild(dataSelectionName);

                ControlTemplate tipFactoryTemplate = new ControlTemplate(typeof(ToolTip)) { VisualTree = tipFactoryBorder };

                ToolTip toolTip = new ToolTip() { Template = tipFactoryTemplate };

                border.SetValue(Border.ToolTipProperty, toolTip);
            }

            // The border extends 6 units past the cell on each side.
            border.SetValue(Border.MarginProperty, new Thickness(-6, 0, -6, 0));

            border.AppendChild(panel);

            // The template's root is the border, which holds the coloured grid.
            return new DataTemplate() { VisualTree = border };
        }
    }
}
