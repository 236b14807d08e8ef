/*
 * Implements a WPF display that offers toggles for the grid, the channel name, the outing and the
 * outing text, plus a layout mode. Its channel choice lives in a SingleConfiguration limited to 32
 * names; drag and drop fills it, and only analog-voltage quantities are accepted. Task and
 * data-selection tracking is handed to a DataSelectionItemHandler, which this control owns and
 * disposes. Name changes are merged through the dispatcher into a single DisplayedNames
 * notification. The control saves its toggles, layout, channel names and default sort order under
 * a version number, and refuses to load data from a newer version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Controls;

namespace DordaVio.Toolbox.Displays.Colour
{
    /// <summary>
    /// A display that shows a colour representing the value in the current tab for the channel in each channel for quick evaluation.
    /// </summary>
    [Serializable, Display("Color", LicenseLevel.Enterprise), ToolboxBitmap(typeof(ColourDisplay), "ColourDisplay.png"), ConfigurationPageReference(typeof(ChannelSelectionConfigurationPage))]
    public class ColourDisplay : Display, IDisplay, IDisplayDropTarget, IChannelSingleConfiguration, ISingleConfiguration<QuantifiedName>, IChannelSingleConfigurationFilter, IChannelOrderingProperties, ISerializable, IDisposable
    {
        /// <summary>
        /// Created in both constructors and disposed in Dispose; TaskSource and IsDisplayVisible
        /// forward to it.
        /// </summary>
        private DataSelectionItemHandler m_dataSelectionItemHandler;
        private bool m_showGrid = true;
        private bool m_showChannelName = true;
        private bool m_showOuting = true;
        private bool m_showOutingText = true;
        private LayoutMode m_layoutMode;
        /// <summary>
        /// Changes go through OnThemeGridBrushChanged, which copies the theme brush into GridBrush
        /// only while the grid is shown.
        /// </summary>
        public static readonly DependencyProperty ThemeGridBrushProperty = DependencyProperty.Register("ThemeGridBrush", typeof(SolidColorBrush), typeof(ColourDisplay), new FrameworkPropertyMetadata(OnThemeGridBrushChanged));
        /// <summary>
        /// True while a deferred DoNotifyChannelNamesChanged is queued, so a burst of name changes
        /// queues only one dispatcher call.
        /// </summary>
        private bool m_notifyChannelNamesChangedPending = false;
        /// <summary>
        /// Collects requests across a burst; a later false request cannot undo a true one before
        /// the deferred call runs.
        /// </summary>
        private bool m_raiseDisplayedNamesChanged = false;
        private SolidColorBrush m_gridBrush;
        private SingleConfiguration<QuantifiedName> m_singleConfiguration;
        /// <summary>
        /// The effect chosen in DragEnter is reported on every DragOver until DragLeave resets it.
        /// </summary>
        private System.Windows.Forms.DragDropEffects m_dragEffect;

        /// <summary>
        /// The style dictionary is loaded once for the type, and every instance merges that same
        /// dictionary into its own resources.
        /// </summary>
        static ColourDisplay()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColourDisplay), new FrameworkPropertyMetadata(typeof(ColourDisplay)));
            s_colourDisplayStyles = new ResourceDictionary() { Source = new Uri("/DordaVio.Toolbox.Displays.Colour;component/Styles/ColourDisplayStyles.xaml", UriKind.RelativeOrAbsolute) };
        }

        /// <summary>
        /// DataContext is the control itself, so bindings resolve against its properties. The grid
        /// brush is computed last because it depends on m_showGrid.
        /// </summary>
        public ColourDisplay() : base(true)
        {
            Resources.MergedDictionaries.Add(s_colourDisplayStyles);
            DataContext = this;
            m_singleConfiguration = new SingleConfiguration<QuantifiedName>(s_channelLimit);
            m_singleConfiguration.NamesChanged += m_singleConfiguration_NamesChanged;
            m_dataSelectionItemHandler = new DataSelectionItemHandler();
            UpdateGridBrush();
        }

        /// <summary>
        /// Deserialisation constructor: stored data from a newer version throws, so only version 1
        /// passes both checks. The configuration is rebuilt with the saved names and sort order,
        /// and NotifyChannelNamesChanged(false) queues the deferred call without asking for a
        /// DisplayedNames notification.
        /// </summary>
        private ColourDisplay(SerializationInfo info, StreamingContext context) : base(true)
        {
            Resources.MergedDictionaries.Add(s_colourDisplayStyles);
            DataContext = this;
            int persistedVersion = info.GetInt32(s_persistenceVersionName);
            if (persistedVersion > s_currentVersion)
            {
                throw new PersistenceVersionTooNewException();
            }

            if (persistedVersion >= 1)
            {
                m_showGrid = info.GetBoolean(ShowGridPropertyName);
                m_showChannelName = info.GetBoolean(ShowChannelNamePropertyName);
                m_showOuting = info.GetBoolean(ShowOutingPropertyName);
                m_showOutingText = info.GetBoolean(ShowOutingTextPropertyName);
                m_layoutMode = (LayoutMode)info.GetValue(LayoutModePropertyName, typeof(LayoutMode));
                // Names are stored as strings and turned back into QuantifiedName values one by
                // one below.
                var serializedNames = (List<string>)info.GetValue(SelectedChannelsName, typeof(List<string>));
                var serializedOrder = (SortOrder)info.GetValue(ChannelSortOrderName, typeof(SortOrder));

                var channelNames = new List<QuantifiedName>();
                foreach (string serializedName in serializedNames)
                {
                    channelNames.Add(new QuantifiedName(serializedName));
                }

                m_singleConfiguration = new SingleConfiguration<QuantifiedName>(s_channelLimit, channelNames, serializedOrder);
                m_singleConfiguration.NamesChanged += m_singleConfiguration_NamesChanged;
                m_dataSelectionItemHandler = new DataSelectionItemHandler();
                NotifyChannelNamesChanged(false);
                UpdateGridBrush();
            }
        }

        /// <summary>
        /// Names are written through ToString and read back through the QuantifiedName string
        /// constructor. The sort order is saved only when the ordering implements IDefaultOrdering;
        /// otherwise the default value of SortOrder is written.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue(s_persistenceVersionName, s_currentVersion);
            info.AddValue(ShowGridPropertyName, m_showGrid);
            info.AddValue(ShowChannelNamePropertyName, m_showChannelName);
            info.AddValue(ShowOutingPropertyName, m_showOuting);
            info.AddValue(ShowOutingTextPropertyName, m_showOutingText);
            info.AddValue(LayoutModePropertyName, m_layoutMode, typeof(LayoutMode));

            List<string> serializedNames = (from n in m_singleConfiguration.Names select n.ToString()).ToList();
            info.AddValue(SelectedChannelsName, serializedNames, typeof(List<string>));

            SortOrder order = default(SortOrder);
            var definedOrder = m_singleConfiguration.Ordering as IDefaultOrdering;
            if (definedOrder != null)
            {
                order = definedOrder.DefaultSortOrder;
            }
            info.AddValue(ChannelSortOrderName, order, typeof(SortOrder));
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The handler, which detaches from the task and disposes its items, is disposed first,
        /// then the names event is unhooked. Both fields are nulled, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_dataSelectionItemHandler != null)
                {
                    m_dataSelectionItemHandler.Dispose();
                    m_dataSelectionItemHandler = null;
                }

                if (m_singleConfiguration != null)
                {
                    m_singleConfiguration.NamesChanged -= m_singleConfiguration_NamesChanged;
                    m_singleConfiguration = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the handler for data selections
        /// </summary>
        public DataSelectionItemHandler DataSelectionItemHandler
        {
            get { return m_dataSelectionItemHandler; }
        }

        private const string ShowGridPropertyName = "ShowGrid";
        /// <summary>
        /// Property to control whether the grid is shown or not
        /// </summary>
        public bool ShowGrid
        {
            get { return m_showGrid; }
            // GridBrush is recomputed before ShowGrid is announced: hiding the grid swaps in a
            // transparent brush and showing it restores the theme brush.
            set
            {
                if (m_showGrid != value)
                {
                    m_showGrid = value;
                    UpdateGridBrush();
                    OnPropertyChanged(ShowGridPropertyName);
                }
            }
        }

        /// <summary>
        /// The brush actually applied to the grid: the theme brush while the grid is shown,
        /// otherwise transparent.
        /// </summary>
        public SolidColorBrush GridBrush
        {
            get { return m_gridBrush; }
            private set
            {
                if (m_gridBrush != value)
                {
                    m_gridBrush = value;
                    OnPropertyChanged("GridBrush");
                }
            }
        }

        /// <summary>
        /// DP for the theme for the grid
        /// </summary>
        public SolidColorBrush ThemeGridBrush
        {
            get { return (SolidColorBrush)GetValue(ThemeGridBrushProperty); }
            set { SetValue(ThemeGridBrushProperty, value); }
        }

        /// <summary>
        /// Called when ThemeGridBrush changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnThemeGridBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourDisplay)d).OnThemeGridBrushChanged();
        }

        /// <summary>
        /// While the grid is hidden the new theme brush is not applied; UpdateGridBrush picks it up
        /// when ShowGrid is turned back on.
        /// </summary>
        private void OnThemeGridBrushChanged()
        {
            if (ShowGrid)
            {
                GridBrush = ThemeGridBrush;
            }
        }

        private const string ShowChannelNamePropertyName = "ShowChannelName";
        /// <summary>
        /// Property to control whether the channel name should be displayed or not
        /// </summary>
        public bool ShowChannelName
        {
            get { return m_showChannelName; }
            set
            {
                if (m_showChannelName != value)
                {
                    m_showChannelName = value;
                    OnPropertyChanged(ShowChannelNamePropertyName);
                }
            }
        }

        private const string ShowOutingPropertyName = "ShowOuting";
        /// <summary>
        /// Property to control whether the data selection colour should be displayed.
        /// </summary>
        public bool ShowOuting
        {
            get { return m_showOuting; }
            set
            {
                if (m_showOuting != value)
                {
                    m_showOuting = value;
                    OnPropertyChanged(ShowOutingPropertyName);
                }
            }
        }

        private const string ShowOutingTextPropertyName = "ShowOutingText";
        /// <summary>
        /// Property to control whether the outing's text should be displayed.
        /// </summary>
        public bool ShowOutingText
        {
            get { return m_showOutingText; }
            set
            {
                if (m_showOutingText != value)
                {
                    m_showOutingText = value;
                    OnPropertyChanged(ShowOutingTextPropertyName);
                }
            }
        }

        private const string LayoutModePropertyName = "LayoutMode";
        /// <summary>
        /// Property to select whether to use LooseGrid or TightGrid for the contents of the display
        /// </summary>
        public LayoutMode LayoutMode
        {
            get { return m_layoutMode; }
            set
            {
                if (m_layoutMode != value)
                {
                    m_layoutMode = value;
                    OnPropertyChanged(LayoutModePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets and sets the source for the task
        /// </summary>
        public ITaskSource TaskSource
        {
            get
            {
                return m_dataSelectionItemHandler.TaskSource;
            }
            set
            {
                m_dataSelectionItemHandler.TaskSource = value;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template part is cast to Grid and handed to ScalingElement; if the template
            // lacks the part, FindName returns null and ScalingElement becomes null.
            ScalingElement = (Grid)Template.FindName(PART_OuterGrid, this);
        }

        internal void UpdateGridBrush()
        {
            GridBrush = m_showGrid ? ThemeGridBrush : System.Windows.Media.Brushes.Transparent;
        }

        void m_singleConfiguration_NamesChanged(object sender, EventArgs e)
        {
            NotifyChannelNamesChanged(true);
        }

        /// <summary>
        /// Three NamesChanged events in one dispatcher turn set the pending flag once and queue one
        /// DoNotifyChannelNamesChanged, which raises DisplayedNames a single time.
        /// </summary>
        private void NotifyChannelNamesChanged(bool raiseDisplayedNamesChanged)
        {
            m_raiseDisplayedNamesChanged |= raiseDisplayedNamesChanged;
            if (!m_notifyChannelNamesChangedPending)
            {
                m_notifyChannelNamesChangedPending = true;
                Dispatcher.BeginInvoke(new Action(DoNotifyChannelNamesChanged));
            }
        }

        /// <summary>
        /// The pending flag is cleared first, so a change raised during the notification queues a
        /// fresh call.
        /// </summary>
        private void DoNotifyChannelNamesChanged()
        {
            m_notifyChannelNamesChangedPending = false;
            if (m_raiseDisplayedNamesChanged)
            {
                OnPropertyChanged("DisplayedNames");
                m_raiseDisplayedNamesChanged = false;
            }
        }

        public bool IsDisplayVisible
        {
            get
            {
                return m_dataSelectionItemHandler.IsDisplayVisible;
            }
            set
            {
                m_dataSelectionItemHandler.IsDisplayVisible = value;
            }
        }

        #region IDisplayDropTarget Members

        /// <summary>
        /// Accepts only data that carries the channel-list format; anything else shows no drop
        /// effect.
        /// </summary>
        void IDisplayDropTarget.DragEnter(System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("Tbx_DragChannels"))
            {
                m_dragEffect = System.Windows.Forms.DragDropEffects.Copy;
            }
            else
            {
                m_dragEffect = System.Windows.Forms.DragDropEffects.None;
            }

            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragOver(System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragLeave()
        {
            m_dragEffect = System.Windows.Forms.DragDropEffects.None;
        }

        /// <summary>
        /// Each dragged name is added only if it passes the analog-voltage filter and is not
        /// already in Names, so a name dropped twice appears once.
        /// </summary>
        void IDisplayDropTarget.Drop(System.Windows.Forms.DragEventArgs e)
        {
            Stream data = e.Data.GetData("Tbx_DragChannels") as Stream;
            foreach (string name in ControlDragDrop.GetNames(data))
            {
                var qn = new QuantifiedName(name);
                if (PassesFilter(qn) && !Names.Contains(qn))
                {
                    Names.Add(qn);
                }
            }
        }

        #endregion

        #region IChannelSingleConfiguration Members
        /// <summary>
        /// This member and the configuration members below forward straight to the
        /// SingleConfiguration, event subscriptions included.
        /// </summary>
        public QuantifiedName Active { get { return m_singleConfiguration.Active; } }
        public event EventHandler ActiveNameChanged
        {
            add { m_singleConfiguration.ActiveNameChanged += value; }
            remove { m_singleConfiguration.ActiveNameChanged -= value; }
        }

        #endregion

        #region ISingleConfiguration<QuantifiedName> Members
        public bool IsDisplayed(QuantifiedName key)
        {
            return m_singleConfiguration.IsDisplayed(key);
        }

        public int Limit { get { return m_singleConfiguration.Limit; } }

        public IList<QuantifiedName> Names { get { return m_singleConfiguration.Names; } }

        public IList<QuantifiedName> DisplayedNames { get { return m_singleConfiguration.DisplayedNames; } }

        public event EventHandler NamesChanged
        {
            add { m_singleConfiguration.NamesChanged += value; }
            remove { m_singleConfiguration.NamesChanged -= value; }
        }
        #endregion

        #region IChannelSingleConfigurationFilter
        /// <summary>
        /// Only allow channels that are analog voltage
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool PassesFilter(QuantifiedName name)
        {
            return name.Quantity == Quantity.AnalogVoltage;
        }
        #endregion

        #region IChannelOrderingProperties Members
        public IOrdering<QuantifiedName> ChannelOrdering
        {
            get { return m_singleConfiguration.Ordering; }
        }

        #endregion

        #region Private Fields

        private static readonly ResourceDictionary s_colourDisplayStyles;
        /// <summary>
        /// Maximum number of names, passed to SingleConfiguration by both constructors.
        /// </summary>
        private const int s_channelLimit = 32;
        /// <summary>
        /// Name for the part that provide the sizing for the scaling elements
        /// </summary>
        private const string PART_OuterGrid = "PART_OuterGrid";
        /// <summary>
        /// GetObjectData stores this value; the deserialisation constructor rejects any stored
        /// version above it and reads fields only from version 1 onward.
        /// </summary>
        private const int s_currentVersion = 1;
        /// <summary>
        /// These keys name the stored values; renaming any of them stops previously saved displays
        /// from loading.
        /// </summary>
        private const string s_persistenceVersionName = "ColourDisplayVersion";
        private const string SelectedChannelsName = "SelectedChannels";
        private const string ChannelSortOrderName = "SortOrder";
        #endregion Private Fields
    }
}
