/*
 * Serves as the base for a WPF items control that shows a left-column list view next to a
 * horizontally scrolling area, with one separate main vertical scroll bar for both.
 * OnApplyTemplate finds the named template parts and subscribes to their events. The left column's
 * scroll viewer then sets the main scroll bar's range and visibility, and the main scroll bar's
 * value is written back as the left column's vertical offset. Requests to resize the column are
 * merged through a dirty flag and run on the dispatcher only while the control is loaded. Derived
 * classes do the actual resizing and handle data selection changes of the task taken from Source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DordaVio.DataAnalysis;
using System.Runtime.CompilerServices;
using DordaVio.Toolbox;
using Qualefen.UI;

namespace DordaVio.Toolbox.Displays.Colour.Controls
{
    /// <summary>
    /// Abstract base class for colourized data grid controls.
    /// </summary>
    public abstract class ColourDisplayGridControlBase : ItemsControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each of these stays null when the template has no part with the matching name; the
        /// helpers below check for null before use, but ResizeColumn can still receive a null
        /// m_leftColumn.
        /// </summary>
        private Border m_topLevelBorder;
        private ScrollViewer m_horizontalScrollViewer;
        private ScrollBar m_horizontalScrollViewerScrollBar;
        private ListView m_leftColumnListView;
        private ScrollViewer m_leftColumnScrollViewer;
        private ScrollBar m_leftColumnScrollBar;
        private GridViewColumn m_leftColumn;
        private ScrollBar m_mainVerticalScrollBar;

        /// <summary>
        /// Holds the task whose DataSelectionsChanged is subscribed, so the handler can be removed
        /// from that same instance after Source or Source.Task changes.
        /// </summary>
        private Task m_task;

        /// <summary>
        /// True from a resize request until UpdateColumnWidth runs, so that at most one dispatcher
        /// callback is waiting at a time.
        /// </summary>
        private bool m_isColumnWidthsDirty;
        /// <summary>
        /// Set by Loaded and cleared by Unloaded; while false no resize is queued or performed.
        /// </summary>
        private bool m_isLoaded;

        /// <summary>
        /// These names must match x:Name values in the control template; the horizontal scroll bar
        /// and vertical scroll bar names are looked up inside the nested ScrollViewer templates,
        /// not in this control's own template.
        /// </summary>
        private const string PART_TopLevelBorder = "PART_TopLevelBorder";
        private const string PART_HorizontalScrollViewer = "PART_HorizontalScrollViewer";
        private const string PART_HorizontalScrollBar = "PART_HorizontalScrollBar";
        private const string PART_LeftColumnListView = "PART_LeftColumnListView";
        private const string PART_VerticalScrollBar = "PART_VerticalScrollBar";
        private const string PART_LeftColumn = "PART_LeftColumn";
        private const string PART_MainVerticalScrollBar = "PART_MainVerticalScrollBar";

        /// <summary>The backing dependency property for <see cref="Source"/>.</summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(ITaskSource), typeof(ColourDisplayGridControlBase), new FrameworkPropertyMetadata(OnSourceChanged));

        /// <summary>The backing dependency property for <see cref="ChannelNames"/>.</summary>
        public static readonly DependencyProperty ChannelNamesProperty = DependencyProperty.Register(nameof(ChannelNames), typeof(IEnumerable<QuantifiedName>), typeof(ColourDisplayGridControlBase), new FrameworkPropertyMetadata(OnChannelNamesChanged));

        /// <summary>The backing dependency property for <see cref="ChannelPropertyFactory"/>.</summary>
        public static readonly DependencyProperty ChannelPropertyFactoryProperty = DependencyProperty.Register(nameof(ChannelPropertyFactory), typeof(ChannelPropertyFactory), typeof(ColourDisplayGridControlBase), new FrameworkPropertyMetadata(OnChannelPropertyFactoryChanged));

        /// <summary>The backing dependency property for <see cref="LayoutMode"/>.</summary>
        public static readonly DependencyProperty LayoutModeProperty = DependencyProperty.Register(nameof(LayoutMode), typeof(LayoutMode), typeof(ColourDisplayGridControlBase), new FrameworkPropertyMetadata(OnLayoutModeChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="ColourDisplayGridControlBase"/> class.
        /// </summary>
        protected ColourDisplayGridControlBase()
        {
            Loaded += ColourDisplayGridControlBase_Loaded;
            Unloaded += ColourDisplayGridControlBase_Unloaded;
        }

        /// <summary>
        /// Gets or sets the source task and data.
        /// </summary>
        public ITaskSource Source
        {
            get { return GetValue(SourceProperty) as ITaskSource; }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourDisplayGridControlBase)d).OnSourceChanged((ITaskSource)e.OldValue, (ITaskSource)e.NewValue);
        }

        /// <summary>
        /// Called when <see cref="Source"/> has changed.
        /// </summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        protected virtual void OnSourceChanged(ITaskSource oldValue, ITaskSource newValue)
        {
            // The old source and its task are unsubscribed first, so events from a replaced source
            // no longer reach this control.
            if (oldValue != null)
            {
                oldValue.TaskChanged -= Source_TaskChanged;
                if (m_task != null)
                {
                    m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                    m_task = null;
                }
            }

            if (newValue != null)
            {
                newValue.TaskChanged += Source_TaskChanged;
                // The current task is taken now; later replacements arrive through
                // Source_TaskChanged.
                m_task = newValue.Task;
                if (m_task != null)
                {
                    m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of channels and their respective QuantifiedNames.
        /// </summary>
        public IEnumerable<QuantifiedName> ChannelNames
        {
            get { return GetValue(ChannelNamesProperty) as IEnumerable<QuantifiedName>; }
            set { SetValue(ChannelNamesProperty, value); }
        }

        private static void OnChannelNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourDisplayGridControlBase)d).OnChannelNamesChanged();
        }

        /// <summary>
        /// Called when the value of <see cref="ChannelNames"/> has changed.
        /// </summary>
        protected virtual void OnChannelNamesChanged()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="Toolbox.ChannelPropertyFactory"/> that provides colouring information for the data.
        /// </summary>
        public ChannelPropertyFactory ChannelPropertyFactory
        {
            get { return GetValue(ChannelPropertyFactoryProperty) as ChannelPropertyFactory; }
            set { SetValue(ChannelPropertyFactoryProperty, value); }
        }

        private static void OnChannelPropertyFactoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourDisplayGridControlBase)d).OnChannelPropertyFactoryChanged((ChannelPropertyFactory)e.OldValue, (ChannelPropertyFactory)e.NewValue);
        }

        /// <summary>
        /// Called when new colouring information has been set for the data.
        /// </summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        protected virtual void OnChannelPropertyFactoryChanged(ChannelPropertyFactory oldValue, ChannelPropertyFactory newValue)
        {
        }

        /// <summary>
        /// Gets or sets the layout mode.
        /// </summary>
        public LayoutMode LayoutMode
        {
            get { return (LayoutMode)GetValue(LayoutModeProperty); }
            set { SetValue(LayoutModeProperty, value); }
        }

        private static void OnLayoutModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourDisplayGridControlBase)d).OnLayoutModeChanged();
        }

        private void OnLayoutModeChanged()
        {
            // Changing the layout mode makes the column widths stale, so a new width pass is
            // requested.
            SetColumnWidthDirty();
        }

        /// <summary>
        /// Gets the task.
        /// </summary>
        protected Task Task
        {
            get { return m_task; }
        }

        /// <summary>
        /// Called when the template of the control has changed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_topLevelBorder = GetTemplateChild(PART_TopLevelBorder) as Border;

            if (m_topLevelBorder != null)
            {
                m_topLevelBorder.SizeChanged += m_topLevelBorder_SizeChanged;
            }

            m_horizontalScrollViewer = GetTemplateChild(PART_HorizontalScrollViewer) as ScrollViewer;
            if (m_horizontalScrollViewer != null)
            {
                // Builds the scroll viewer's own template now, so that FindName can locate its
                // scroll bar before the first layout pass.
                m_horizontalScrollViewer.ApplyTemplate();

                m_horizontalScrollViewerScrollBar = m_horizontalScrollViewer.Template.FindName(PART_HorizontalScrollBar, m_horizontalScrollViewer) as ScrollBar;
                if (m_horizontalScrollViewerScrollBar != null)
                {
                    m_horizontalScrollViewerScrollBar.IsVisibleChanged += m_horizontalScrollViewerScrollBar_IsVisibleChanged;
                }
            }

            m_leftColumnListView = GetTemplateChild(PART_LeftColumnListView) as ListView;
            if (m_leftColumnListView != null)
            {
                m_leftColumnListView.SizeChanged += m_leftColumnListView_SizeChanged;
                m_leftColumnListView.PreviewMouseWheel += m_leftColumnListView_PreviewMouseWheel;
                m_leftColumnListView.PreviewMouseDown += m_leftColumnListView_PreviewMouseDown;
            }

            // GetScrollViewer returns null when the list view is missing, so the whole left-column
            // scroll setup is skipped in that case.
            m_leftColumnScrollViewer = GetScrollViewer(m_leftColumnListView);
            if (m_leftColumnScrollViewer != null)
            {
                m_leftColumnScrollViewer.ScrollChanged += m_leftColumnScrollViewer_ScrollChanged;
                m_leftColumnScrollViewer.ApplyTemplate();

                m_leftColumnScrollBar = m_leftColumnScrollViewer.Template.FindName(PART_VerticalScrollBar, m_leftColumnScrollViewer) as ScrollBar;
                if (m_leftColumnScrollBar != null)
                {
                    m_leftColumnScrollBar.SizeChanged += m_leftColumnScrollBar_SizeChanged;
                }
            }

            m_leftColumn = GetTemplateChild(PART_LeftColumn) as GridViewColumn;

            m_mainVerticalScrollBar = GetTemplateChild(PART_MainVerticalScrollBar) as ScrollBar;
            if (m_mainVerticalScrollBar != null)
            {
                m_mainVerticalScrollBar.Scroll += m_mainVerticalScrollBar_Scroll;
                m_mainVerticalScrollBar.ValueChanged += m_mainVerticalScrollBar_ValueChanged;
                m_mainVerticalScrollBar.IsVisibleChanged += m_mainVerticalScrollBar_IsVisibleChanged;
                m_mainVerticalScrollBar.PreviewMouseWheel += m_mainVerticalScrollBar_PreviewMouseWheel;
            }

            // Gives the main scroll bar the left column's current range and visibility as soon as
            // the parts are known.
            UpdateVerticalScrollBarProperties();

            // A width pass is requested only when the left column exists. If the control is not
            // loaded yet, the flag is just set and the Loaded handler performs the pass.
            if (m_leftColumnListView != null)
            {
                SetColumnWidthDirty();
            }
        }

        /// <summary>
        /// Called when the task of <see cref="Source"/> has changed.
        /// </summary>
        protected virtual void Source_TaskChanged(object sender, EventArgs e)
        {
            // Moves the DataSelectionsChanged subscription from the previous task to the task now
            // held by Source, so only one task feeds the handler.
            if (m_task != null)
            {
                m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
            }

            m_task = Source.Task;

            if (m_task != null)
            {
                m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
            }
        }

        /// <summary>
        /// Derived classes react here when the current task's data selections change.
        /// </summary>
        protected abstract void m_task_DataSelectionsChanged(object sender, EventArgs e);

        /// <summary>
        /// Marks the column widths as needing an update.
        /// </summary>
        protected void SetColumnWidthDirty()
        {
            // For example, two calls before rendering: the first finds wasDirty false and queues
            // UpdateColumnWidth, and the second finds it true and queues nothing. Calls made while
            // unloaded only set the flag.
            bool wasDirty = m_isColumnWidthsDirty;
            m_isColumnWidthsDirty = true;
            if (!wasDirty && m_isLoaded)
            {
                Dispatcher.InvokeAsync(UpdateColumnWidth, System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        private void UpdateColumnWidth()
        {
            // If the control was unloaded after the callback was queued, nothing runs and the flag
            // stays set until Loaded calls this method again.
            if (m_isLoaded)
            {
                // The flag is cleared before ResizeColumn runs, so a request made during resizing
                // queues a new pass instead of being lost.
                m_isColumnWidthsDirty = false;
                ResizeColumn(m_leftColumn);
            }
        }

        /// <summary>
        /// Derived classes compute and apply the column width here; the argument is the
        /// PART_LeftColumn column and can be null.
        /// </summary>
        protected abstract void ResizeColumn(GridViewColumn column);

        private void m_leftColumnListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The horizontal area's height follows the left column list view's height.
            UpdateHorizontalScrollViewerHeight();
        }

        private void m_leftColumnScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling or content changes in the left column can change its extent, so the main
            // scroll bar's range is copied again.
            UpdateVerticalScrollBarProperties();
        }

        private void m_leftColumnScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateVerticalScrollBarProperties();
        }

        /// <summary>
        /// Converts a System.Drawing colour into a new WPF solid brush and keeps its alpha, so (A
        /// 128, R 255, G 0, B 0) becomes a half-transparent red brush.
        /// </summary>
        protected static System.Windows.Media.Brush ColorToBrush(System.Drawing.Color colour)
        {
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B));
        }

        private void ColourDisplayGridControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the flag first lets UpdateColumnWidth run the width pass that was requested
            // while the control was unloaded.
            m_isLoaded = true;
            UpdateColumnWidth();
        }

        private void ColourDisplayGridControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            m_isLoaded = false;
        }

        private ScrollViewer GetScrollViewer(ListView listView)
        {
            ScrollViewer viewer = null;

            if (listView != null)
            {
                // The list view's template must be applied before its ScrollViewer exists among
                // its visual children; the first ScrollViewer found is used, or null if none is
                // found.
                listView.ApplyTemplate();
                viewer = listView.FindChildren<ScrollViewer>().FirstOrDefault();
            }

            return viewer;
        }

        private void m_topLevelBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHorizontalScrollViewerHeight();
        }

        private void UpdateHorizontalScrollViewerHeight()
        {
            if (m_topLevelBorder != null && m_horizontalScrollViewer != null && m_leftColumnListView != null)
            {
                // Takes the smaller of the two Height values, so a list view of 300 inside a
                // border of 200 gives 200. If the list view's Height is unset (NaN), the
                // comparison is false and the border's Height is taken.
                m_horizontalScrollViewer.Height = m_leftColumnListView.Height < m_topLevelBorder.Height ? m_leftColumnListView.Height : m_topLevelBorder.Height;
            }
        }

        private void m_horizontalScrollViewerScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateBottomSpacing();
        }

        private void m_mainVerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Both the Scroll and ValueChanged handlers copy the main scroll bar's value into the
            // left column's vertical offset, so a drag and a value set in code both move the rows.
            SetScrollViewersVerticalOffset(m_mainVerticalScrollBar.Value);
        }

        private void m_mainVerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetScrollViewersVerticalOffset(m_mainVerticalScrollBar.Value);
        }

        private void SetScrollViewersVerticalOffset(double offset)
        {
            // Only the left column's scroll viewer is moved here, and nothing happens when it is
            // absent.
            m_leftColumnScrollViewer?.ScrollToVerticalOffset(offset);
        }

        private void m_mainVerticalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateBottomSpacing();
        }

        private void m_mainVerticalScrollBar_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Both operands are ints, so the division truncates: a Delta of 120 with a step of 120
            // gives 1, -240 gives -2, and 60 gives 0. Each notch moves by one ViewportSize, so a
            // Value of 10 with a viewport of 5 and a Delta of 120 becomes 5.
            m_mainVerticalScrollBar.Value = m_mainVerticalScrollBar.Value - e.Delta / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta * m_mainVerticalScrollBar.ViewportSize;
            // Marking the event handled stops the scroll bar's default wheel handling, so the
            // wheel only moves it by the amount computed above.
            e.Handled = true;
        }

        private void UpdateBottomSpacing()
        {
            if (m_mainVerticalScrollBar != null && m_horizontalScrollViewer != null && m_leftColumnListView != null)
            {
                // When both scroll bars show, the left column's bottom padding and the main scroll
                // bar's bottom margin equal the horizontal scroll bar's height, so they end above
                // that bar. Otherwise the padding is zero and the margin is 2.
                if (m_mainVerticalScrollBar.Visibility == Visibility.Visible && m_horizontalScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    if (m_horizontalScrollViewerScrollBar != null)
                    {
                        var margin = new Thickness(0, 0, 0, m_horizontalScrollViewerScrollBar.Height);
                        m_leftColumnListView.Padding = margin;
                        m_mainVerticalScrollBar.Margin = margin;
                    }
                }
                else
                {
                    m_leftColumnListView.Padding = new Thickness(0);
                    m_mainVerticalScrollBar.Margin = new Thickness(0, 0, 0, 2);
                }
            }
        }

        private void UpdateVerticalScrollBarProperties()
        {
            if (m_leftColumnScrollViewer != null && m_mainVerticalScrollBar != null && m_leftColumnScrollBar != null)
            {
                // The main scroll bar takes its viewport and range from the left column's own
                // scroll bar, so its values are in the same units as the left column's vertical
                // offset.
                m_mainVerticalScrollBar.ViewportSize = m_leftColumnScrollBar.ViewportSize;
                m_mainVerticalScrollBar.Minimum = m_leftColumnScrollBar.Minimum;
                m_mainVerticalScrollBar.Maximum = m_leftColumnScrollBar.Maximum;

                // The scroll bar shows only when the content is taller than the viewport. Hidden
                // keeps its layout space, unlike Collapsed.
                var visibility = m_leftColumnScrollViewer.ExtentHeight > m_leftColumnScrollViewer.ViewportHeight ? Visibility.Visible : Visibility.Hidden;
                m_mainVerticalScrollBar.Visibility = visibility;
                if (visibility != Visibility.Visible)
                {
                    // When there is nothing to scroll, the scroll bar and the rows are reset to
                    // the top so no old offset remains.
                    m_mainVerticalScrollBar.Value = 0;
                    SetScrollViewersVerticalOffset(m_mainVerticalScrollBar.Value);
                }
            }
        }

        private void m_leftColumnListView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (!e.Handled && m_mainVerticalScrollBar != null)
            {
                // The original event is marked handled so the list view does not scroll itself. A
                // copy is then raised on the main scroll bar, whose wheel handler moves both areas
                // by the same step.
                e.Handled = true;
                var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = PreviewMouseWheelEvent,
                    Source = sender
                };
                m_mainVerticalScrollBar.RaiseEvent(eventArg);
            }
        }

        private void m_leftColumnListView_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Left-button presses are handled in the preview phase, so they never reach the list
            // view's own handling, such as selecting items.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for the specified property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName fills in the calling member's name, so a property setter can call
            // this without passing a name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
