/*
 * Shows the channels of one data selection item as a column of coloured cells, and exposes the
 * item's caption and colour as bindable properties. Setting DataSelectionItem or ChannelNames, or
 * changing the channel property factory, rebuilds one ChannelViewModel per channel name and then
 * pushes a cursor time into each of them. The control subscribes to events on the item and on its
 * DataSelection; it swaps these subscriptions whenever the item changes and drops the selection
 * ones when the selection terminates. CreateCellTemplate builds each cell in code: a background
 * bound to the channel value, grid-line borders, and a tooltip whose content depends on which
 * names the column already shows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DordaVio.Toolbox.Controls;
using DordaVio.Toolbox.Controls.Converters;
using DordaVio.Toolbox.Displays.Colour.ViewModels;

namespace DordaVio.Toolbox.Displays.Colour.Controls
{
    public class ColourDisplayOutingColumnControl : ColourDisplayColumnControlBase
    {
        private string m_dataSelectionName;
        /// <summary>
        /// Item whose events are currently subscribed. It is kept apart from the dependency
        /// property so the previous item can still be unhooked after the property already holds the
        /// new one.
        /// </summary>
        private DataSelectionItem m_dataSelectionItem;

        /// <summary>
        /// Each new value runs OnDataSelectionItemChanged, which moves the event subscriptions and
        /// rebuilds the channel view models.
        /// </summary>
        public static readonly DependencyProperty DataSelectionItemProperty =
            DependencyProperty.Register("DataSelectionItem",
                typeof(DataSelectionItem),
                typeof(ColourDisplayOutingColumnControl),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnDataSelectionItemChanged)
                )
            );

        /// <summary>
        /// Only assigning a different collection fires the callback; adding to or removing from the
        /// same collection does not rebuild the view models.
        /// </summary>
        public static readonly DependencyProperty ChannelNamesProperty =
            DependencyProperty.Register("ChannelNames",
                typeof(IEnumerable<DataAnalysis.QuantifiedName>),
                typeof(ColourDisplayOutingColumnControl),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnChannelNamesChanged)
                )
            );

        static ColourDisplayOutingColumnControl()
        {
            // Points the default style key at this type, so WPF looks up a style for this control
            // rather than using the base class's style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ColourDisplayOutingColumnControl),
                new FrameworkPropertyMetadata(
                    typeof(ColourDisplayOutingColumnControl)
                )
            );
        }

        /// <summary>
        /// Starts as opaque black until an item with a DataSelection supplies its colour.
        /// </summary>
        private Brush m_dataSelectionColour = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
        /// <summary>
        /// Selection whose caption, colour and terminating events are subscribed. It is null when
        /// the item has no selection or after the selection has terminated.
        /// </summary>
        private DataAnalysis.DataSelection m_dataSelection;

        public ColourDisplayOutingColumnControl()
        {
        }
        public string DataSelectionName
        {
            get => m_dataSelectionName;
            set
            {
                if(m_dataSelectionName != value)
                {
                    m_dataSelectionName = value;
                    OnPropertyChanged(nameof(DataSelectionName));
                    // The outing name is copied into cell tooltips as a fixed value when the
                    // template is built, so a new name marks the column dirty.
                    SetDirty(DirtyFlags.Column);
                }
            }
        }

        public Brush DataSelectionColour
        {
            get => m_dataSelectionColour;
            set
            {
                // Brushes compare by reference, so a new brush of the same colour still counts as
                // a change and raises a notification.
                if (m_dataSelectionColour != value)
                {
                    m_dataSelectionColour = value;
                    OnPropertyChanged(nameof(DataSelectionColour));
                }
            }
        }

        protected override void OnChannelPropertyFactoryChanged(ChannelPropertyFactory oldValue, ChannelPropertyFactory newValue)
        {
            // The factory is one of the three inputs RefreshChannelViewModels needs before it
            // builds any view models.
            RefreshChannelViewModels();
        }

        #region DataSelectionItem

        public DataSelectionItem DataSelectionItem
        {
            get => GetValue(DataSelectionItemProperty) as DataSelectionItem;
            set => SetValue(DataSelectionItemProperty, value);
        }

        private static void OnDataSelectionItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourDisplayOutingColumnControl)d).OnDataSelectionItemChanged();
        }

        /// <summary>
        /// The old item and selection are unhooked first, so events from a replaced item no longer
        /// update this column.
        /// </summary>
        private void OnDataSelectionItemChanged()
        {
            if(m_dataSelectionItem != null)
            {
                m_dataSelectionItem.StartTimeChanged -= dataSelectionItemViewModel_DataSelectionItem_StartTimeChanged;
                m_dataSelectionItem.EndTimeChanged -= dataSelectionItemViewModel_DataSelectionItem_EndTimeChanged;
                if (m_dataSelection != null)
                {
                    m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
                    m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;
                    m_dataSelection.Terminating -= m_dataSelection_Terminating;
                    m_dataSelection = null;
                }
            }
            m_dataSelectionItem = DataSelectionItem;
            if(m_dataSelectionItem != null)
            {
                m_dataSelectionItem.StartTimeChanged += dataSelectionItemViewModel_DataSelectionItem_StartTimeChanged;
                m_dataSelectionItem.EndTimeChanged += dataSelectionItemViewModel_DataSelectionItem_EndTimeChanged;
                m_dataSelection = m_dataSelectionItem.DataSelection;
                // When the new item has no DataSelection, DataSelectionName and
                // DataSelectionColour keep their previous values.
                if (m_dataSelection != null)
                {
                    m_dataSelection.CaptionChanged += m_dataSelection_CaptionChanged;
                    m_dataSelection.ColorChanged += m_dataSelection_ColorChanged;
                    m_dataSelection.Terminating += m_dataSelection_Terminating;
                    DataSelectionName = m_dataSelectionItem.OutingCaption;
                    DataSelectionColour = ColourDisplayColumnControlBase.ColorToBrush(m_dataSelectionItem.Colour);
                }
            }
            // Runs even when the item was cleared to null, which leaves the column with an empty
            // view model list.
            RefreshChannelViewModels();
        }
        #endregion

        #region ChannelNames

        public IEnumerable<DataAnalysis.QuantifiedName> ChannelNames
        {
            get => GetValue(ChannelNamesProperty) as IEnumerable<DataAnalysis.QuantifiedName>;
            set => SetValue(ChannelNamesProperty, value);
        }

        private static void OnChannelNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourDisplayOutingColumnControl)d).OnChannelNamesChanged();
        }

        private void OnChannelNamesChanged()
        {
            RefreshChannelViewModels();
        }
        #endregion

        /// <summary>
        /// While the item is live and not paused, task cursor moves are ignored, because
        /// UpdateChannelViewModelValues then tracks the item's end time instead.
        /// </summary>
        protected override void m_task_CursorTimeChanged(object sender, System.EventArgs e)
        {
            // With no item set, the cursor change is passed on like any non-live selection.
            if(m_dataSelectionItem == null || !m_dataSelectionItem.IsRealTime || m_dataSelectionItem.IsPaused)
            {
                base.m_task_CursorTimeChanged(sender, e);
            }
        }

        protected override void UpdateChannelViewModelValues()
        {
            // With no Task or no item, the channel values are left as they are.
            if(Task != null && m_dataSelectionItem != null)
            {
                // Task.Cursor is an offset from the item's start. With StartTime 1,000,000 and
                // Cursor 250, the cells get 1,000,250. A live, unpaused item with EndTime
                // 5,000,000 gives 5,000,000 whatever the cursor is.
                long cursor = m_dataSelectionItem.IsRealTime && !m_dataSelectionItem.IsPaused
                    ? m_dataSelectionItem.EndTime
                    : m_dataSelectionItem.StartTime + (this.Task.Cursor);

                foreach (ChannelViewModel channel in ChannelViewModels)
                {
                    channel.UpdateCursorTime(cursor);
                }
            }
        }

        /// <summary>
        /// Only the selection's events are dropped; the item stays subscribed, and the name and
        /// colour keep their last values.
        /// </summary>
        private void m_dataSelection_Terminating(object sender, System.EventArgs e)
        {
            if(m_dataSelection != null)
            {
                m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
                m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;
                m_dataSelection.Terminating -= m_dataSelection_Terminating;
                m_dataSelection = null;
            }
        }

        private void m_dataSelection_CaptionChanged(object sender, System.EventArgs e)
        {
            // The caption is read from the item's OutingCaption, not from the sender.
            DataSelectionName = m_dataSelectionItem.OutingCaption;
        }

        private void m_dataSelection_ColorChanged(object sender, System.EventArgs e)
        {
            // Converts the System.Drawing colour to a WPF brush and keeps alpha; for example, A
            // 255, R 200, G 0, B 0 gives an opaque dark red.
            System.Drawing.Color c = ((DataAnalysis.DataSelection)sender).Color;
            DataSelectionColour = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
        }

        private void RefreshChannelViewModels()
        {
            // Old view models go through CleanUpViewModels before the list is replaced.
            CleanUpViewModels();
            List<ChannelViewModel> viewModels = new List<ChannelViewModel>();
            // All three inputs must be set, or the column gets an empty list. Duplicate channel
            // names produce duplicate view models.
            if(m_dataSelectionItem != null && ChannelNames != null && ChannelPropertyFactory != null)
            {
                foreach(DataAnalysis.QuantifiedName quantifiedName in ChannelNames)
                {
                    ChannelViewModel viewModel = new ChannelViewModel(m_dataSelectionItem, quantifiedName);
                    viewModel.ChannelDataChanged += new System.EventHandler(ChannelViewModel_ChannelDataChanged);
                    viewModels.Add(viewModel);
                }
            }
            ChannelViewModels = viewModels;
            // Pushes the current cursor time into the fresh models so the cells show values at
            // once, instead of waiting for the next cursor change.
            UpdateChannelViewModelValues();
            SetDirty(DirtyFlags.Column);
        }

        protected override System.Windows.DataTemplate CreateCellTemplate(double width)
        {
            // The cell colour comes from the channel's Value, turned into a brush by the shared
            // UInt32 converter.
            Binding backgroundBinding = new Binding(nameof(ChannelViewModel.Value))
            {
                Mode = BindingMode.OneWay,
                Converter = s_uint32ToSolidColorBrushConverter
            };

            //grid background with cell value

            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            grid.SetValue(Grid.BackgroundProperty, backgroundBinding);
            // Every cell uses a fixed height of 17.
            grid.SetValue(FrameworkElement.HeightProperty, 17d);

            //border for grid lines

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));

            // Source is set to this control so the border brush comes from the control's
            // GridBrush, not from the cell's ChannelViewModel data context.
            var styleBinding = new Binding(nameof(GridBrush))
            {
                Source = this,
            };
            border.SetBinding(Border.BorderBrushProperty, styleBinding);
            // Only the right and bottom edges are drawn, so neighbouring cells share single grid
            // lines instead of doubling them.
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0d, 0d, 1d, 1d));
            border.SetValue(Border.PaddingProperty, new Thickness(4d, 0d, 4d, 0d));
            border.SetValue(FrameworkElement.MinWidthProperty, width);
            border.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
            // There are three tooltip cases. If channel names are hidden, the tooltip shows the
            // channel name plus the outing name when ShowOuting or ShowOutingText is false. If
            // channel names are shown but outing text is not, it shows only the outing name. If
            // both are shown, there is no tooltip.
            if(!ShowChannelName)
            {
                //tooltip on border

                FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));

                //channelName textBlock
                FrameworkElementFactory channelNameTextBlock =
                    new FrameworkElementFactory(typeof(TextBlock));
                Binding channelNameTextBlockTextBinding = new Binding(nameof(ChannelViewModel.Name));
                channelNameTextBlock.SetBinding(TextBlock.TextProperty, channelNameTextBlockTextBinding);
                channelNameTextBlock.SetValue(FrameworkElement.MarginProperty, new Thickness(3d, 0d, 3d, 0d));
                channelNameTextBlock.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                // A resource reference is looked up by key at runtime, so the text follows theme
                // changes without rebuilding the template.
                channelNameTextBlock.SetResourceReference(TextBlock.ForegroundProperty, s_themeForegroundBrush);

                stackPanel.AppendChild(channelNameTextBlock);

                if(ShowOuting == false || ShowOutingText == false)
                {
                    //outingName textBlock
                    FrameworkElementFactory outingNameTextBlock =
                        new FrameworkElementFactory(typeof(TextBlock));
                    // This holds the value of DataSelectionName when the template was built, not a
                    // binding, so a later caption change needs a new template.
                    outingNameTextBlock.SetValue(TextBlock.TextProperty, DataSelectionName);
                    outingNameTextBlock.SetValue(FrameworkElement.MarginProperty, new Thickness(3d, 0d, 3d, 0d));
                    outingNameTextBlock.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                    outingNameTextBlock.SetResourceReference(TextBlock.ForegroundProperty, s_themeForegroundBrush);

                    stackPanel.AppendChild(outingNameTextBlock);
                }

                //need a wrapper border to get borders on tooltip
                FrameworkElementFactory wrapperBorder = new FrameworkElementFactory(typeof(Border));
                wrapperBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1d));
                wrapperBorder.SetResourceReference(Border.BackgroundProperty, s_themeBackgroundBrush);
                wrapperBorder.SetResourceReference(Border.BorderBrushProperty, s_themeBorderBrush);
                wrapperBorder.AppendChild(stackPanel);
                // Replacing the ToolTip's own template with the wrapper border makes the themed
                // background and border the whole tooltip chrome.
                ControlTemplate tooltipTemplate = new ControlTemplate(typeof(ToolTip)) { VisualTree = wrapperBorder };
                ToolTip toolTip = new ToolTip { Template = tooltipTemplate };

                border.SetValue(FrameworkElement.ToolTipProperty, toolTip);
            }
            else if (ShowOuting == false || ShowOutingText == false)
            {
                //outingName textBlock
                FrameworkElementFactory tooltipTextBlock =
                    new FrameworkElementFactory(typeof(TextBlock));
                tooltipTextBlock.SetValue(TextBlock.TextProperty, DataSelectionName);
                tooltipTextBlock.SetValue(FrameworkElement.MarginProperty, new Thickness(3d, 0d, 3d, 0d));
                tooltipTextBlock.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                tooltipTextBlock.SetResourceReference(TextBlock.ForegroundProperty, s_themeForegroundBrush);

                //need a wrapper border to get borders on tooltip
                FrameworkElementFactory wrapperBorder = new FrameworkElementFactory(typeof(Border));
                wrapperBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1d));
                wrapperBorder.SetResourceReference(Border.BackgroundProperty, s_themeBackgroundBrush);
                wrapperBorder.SetResourceReference(Border.BorderBrushProperty, s_themeBorderBrush);
                wrapperBorder.AppendChild(tooltipTextBlock);
                ControlTemplate tooltipTemplate = new ControlTemplate(typeof(ToolTip)) { VisualTree = wrapperBorder };
                ToolTip toolTip = new ToolTip { Template = tooltipTemplate };

                border.SetValue(FrameworkElement.ToolTipProperty, toolTip);
            }

            // The negative horizontal margin pulls the border 6 pixels past each side of its slot.
            border.SetValue(FrameworkElement.MarginProperty, new Thickness(-6d, 0d, -6d, 0d));
            border.AppendChild(grid);

            DataTemplate cellTemplate = new DataTemplate { VisualTree = border };
            return cellTemplate;
        }

        /// <summary>
        /// One converter instance is shared by every column's templates.
        /// </summary>
        private static readonly UInt32ToSolidColorBrushConverter s_uint32ToSolidColorBrushConverter =
            new UInt32ToSolidColorBrushConverter();

        /// <summary>
        /// Resource keys resolved at runtime against the current theme.
        /// </summary>
        private const string s_themeForegroundBrush = "ThemeForegroundBrush";
        private const string s_themeBackgroundBrush = "ThemeBackgroundBrush";
        private const string s_themeBorderBrush = "ThemeBorderBrush";
    }
}
