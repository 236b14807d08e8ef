namespace DordaVio.Toolbox.Displays.Times
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Windows.Forms;
    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Displays.GridDisplay;

    /// <summary>
    /// Display Channel Time
    /// </summary>
    [Serializable]
    [System.Drawing.ToolboxBitmap(typeof(TimeChannelsDisplay), "TimeChannelsDisplay.bmp")]
    [ConfigurationPageReference(typeof(ChannelSelectionConfigurationPage))]
    [Display("Time Channels", LicenseLevel.Paid)]
    public class TimeChannelsDisplay : BaseGridDisplay, IChannelSingleConfiguration, IDisplayDropTarget, IChannelSingleConfigurationFilter, IChannelOrderingProperties
    {
        /// <summary>
        /// Max channel count
        /// </summary>
        private const int ChannelLimit = 32;

        /// <summary>
        /// Number of columns in the grid
        /// </summary>
        private const int NumColumns = 3;

        /// <summary>
        /// Columns of rows in the grid display
        /// </summary>
        private enum Columns
        {
            /// <summary>
            /// Name column
            /// </summary>
            ChannelName,

            /// <summary>
            /// Date column
            /// </summary>
            Date,

            /// <summary>
            /// Value column
            /// </summary>
            Value
        }

        /// <summary>
        /// Format strings for Date
        /// </summary>
        public enum DateFormat
        {
            /// <summary>
            /// No date specified
            /// </summary>
            None,

            /// <summary>
            /// Short date
            /// </summary>
            Short,

            /// <summary>
            /// Entire date
            /// </summary>
            Long
        }

        /// <summary>
        /// Format strings for hour format
        /// </summary>
        public enum HourFormat
        {
            /// <summary>
            /// Show last 2 digits of seconds
            /// </summary>
            Seconds,

            /// <summary>
            /// Show full seconds, but only 2 digits of truncated minutes
            /// </summary>
            Minutes,

            /// <summary>
            /// Show minutes, seconds, but only 2 digits of out of bounds hours
            /// </summary>
            Hours,

            /// <summary>
            /// Show full hours, minutes and seconds
            /// 
            /// No days calculation
            /// </summary>
            Days
        }

        /// <summary>
        /// Display format for Unix Time
        /// </summary>
        public enum UnixTimeFormat
        {
            /// <summary>
            /// 12 hour clock
            /// </summary>
            Time12Hour,

            /// <summary>
            /// 24 hour clock
            /// </summary>
            Time24Hour
        }

        /// <summary>
        /// Virtual key code APIs
        /// </summary>
        private class User32
        {
            /// <summary>
            /// Need this for keydown to trap brackets and del
            /// </summary>
            /// <param name="ch">Character</param>
            /// <returns>Key code</returns>
            [DllImport("user32.dll")]
            public static extern short VkKeyScan(char ch);
        }

        /// <summary>
        /// Key code for '['
        /// </summary>
        private static readonly short s_leftBraceKey = User32.VkKeyScan('[');

        /// <summary>
        /// Key code for ']'
        /// </summary>
        private static readonly short s_rightBraceKey = User32.VkKeyScan(']');

        /// <summary>
        /// Persistable string for date format
        /// </summary>
        private const string PersistDateFormat = "dateFormat";

        /// <summary>
        /// Persistable string for time format
        /// </summary>
        private const string PersistTimeFormat = "timeFormat";

        /// <summary>
        /// Persistable string for unix time format
        /// </summary>
        private const string PersistUnixTimeFormat = "unixTimeFormat";

        /// <summary>
        /// Persistable string for channel selection
        /// </summary>
        private const string PersistSelectedChannels = "selectedChannels";

        /// <summary>
        /// Persistable string for sort order
        /// </summary>
        private const string PersistSortOrder = "sortOrder";

        /// <summary>
        /// Menu item for show channel name
        /// </summary>
        private ToolStripMenuItem m_showChannelNameToolStripMenuItem;

        /// <summary>
        /// Menu item for show date
        /// </summary>
        private ToolStripMenuItem m_showDateToolStripMenuItem;

        /// <summary>
        /// Menu item for seconds format
        /// </summary>
        private ToolStripMenuItem m_timeFormatSecondsToolStripMenuItem;

        /// <summary>
        /// Menu item for minutes format
        /// </summary>
        private ToolStripMenuItem m_timeFormatMinutesToolStripMenuItem;

        /// <summary>
        /// Menu item for hours format
        /// </summary>
        private ToolStripMenuItem m_timeFormatHoursToolStripMenuItem;

        /// <summary>
        /// Menu item for days format
        /// </summary>
        private ToolStripMenuItem m_timeFormatDaysToolStripMenuItem;

        /// <summary>
        /// Menu item for time 12 hour format
        /// </summary>
        private ToolStripMenuItem m_unixTime12HourToolStripMenuItem;

        /// <summary>
        /// Menu item for time 24 hour format
        /// </summary>
        private ToolStripMenuItem m_unixTime24HourToolStripMenuItem;

        /// <summary>
        /// Menu item for date short
        /// </summary>
        private ToolStripMenuItem m_dateFormatShortToolStripMenuItem;

        /// <summary>
        /// Menu item for date long
        /// </summary>
        private ToolStripMenuItem m_dateFormatLongToolStripMenuItem;

        /// <summary>
        /// Contains raw channel names selected to be controlled
        /// </summary>
        private SingleConfiguration<QuantifiedName> m_singleConfiguration;

        /// <summary>
        /// Channel entries in the display
        /// </summary>
        private List<TimeChannelEntry> m_entries = new List<TimeChannelEntry>();

        /// <summary>
        /// A flag indicating the entries are dirty
        /// </summary>
        private bool m_entriesDirty = true;

        /// <summary>
        /// Drag drop effects
        /// </summary>
        private DragDropEffects m_dragEffect;

        /// <summary>
        /// Column header entry where channel name and date are static
        /// </summary>
        private TimeChannelEntry m_headerEntry;

        /// <summary>
        /// Format string for Unix Time
        /// </summary>
        private string m_unixTimeFormatString;

        /// <summary>
        /// Format string for Time
        /// </summary>
        private string m_timeFormatString;

        /// <summary>
        /// Time Precision
        /// </summary>
        private int m_timePrecision = 3;

        /// <summary>
        /// Selected Entry index
        /// </summary>
        private int m_selectedEntryIndex;

        /// <summary>
        /// Hold the date display format
        /// </summary>
        private DateFormat m_dateDisplayFormat = DateFormat.Long;

        /// <summary>
        /// Hold the time display format
        /// </summary>
        private HourFormat m_timeDisplayFormat = HourFormat.Minutes;

        /// <summary>
        /// Hold the unix time display format
        /// </summary>
        private UnixTimeFormat m_unixTimeFormat = UnixTimeFormat.Time24Hour;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeChannelsDisplay"/> class.
        /// </summary>
        public TimeChannelsDisplay()
            : base(NumColumns)
        {
            // Initialize configuration with limit
            m_singleConfiguration = new SingleConfiguration<QuantifiedName>(ChannelLimit);
            // The handler is hooked here and again in OnLoadObjectData, because loading replaces
            // m_singleConfiguration with a new instance whose Ordering needs its own subscription.
            m_singleConfiguration.Ordering.OrderChanged += m_singleConfiguration_Ordering_OrderChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeChannelsDisplay"/> class.
        /// </summary>
        /// <param name="info">data</param>
        /// <param name="context">Info</param>
        public TimeChannelsDisplay(SerializationInfo info, StreamingContext context)
            : base(NumColumns, info, context)
        {
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="disposing">true if user</param>
        protected override void Dispose(bool disposing)
        {
            // Trap disposing
            if (disposing)
            {
                // Cleanup entries
                CleanUpEntries();

                // Dispose shared config
                if (m_singleConfiguration != null)
                {
                    // The handler is unhooked before the field is nulled, so the ordering no
                    // longer holds a reference back to this display.
                    m_singleConfiguration.Ordering.OrderChanged -= m_singleConfiguration_Ordering_OrderChanged;
                    m_singleConfiguration = null;
                }
            }

            // Callout
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the source object
        /// </summary>
        public ISingleDataSelectionSource Source
        {
            // The getter returns null when TaskSource does not implement
            // ISingleDataSelectionSource.
            get { return TaskSource as ISingleDataSelectionSource; }
            set { TaskSource = value; }
        }

        /// <summary>
        /// Set or gets a flag indicating the display is visible
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDisplayVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to display the channel names
        /// </summary>
        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        public bool ShowChannelName
        {
            get
            {
                // The column counts as shown when its width is nonzero; the setter stores either
                // one third (1.0 / NumColumns) or 0.
                return ColumnWidths[(int)Columns.ChannelName] != 0;
            }

            set
            {
                if (value != ShowChannelName)
                {
                    // With NumColumns = 3, showing the column gives it a width of 0.333...,
                    // whatever width it had before it was hidden.
                    ColumnWidths[(int)Columns.ChannelName] = value ? (1.0 / NumColumns) : 0;
                    // The property-changed notice and the menu check are updated before SetDirty
                    // requests a redraw.
                    FirePropertyChanged("ShowChannelName");
                    UpdateShowChannelNameToolStripMenuItem();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to display the date column
        /// </summary>
        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        public bool ShowDate
        {
            get
            {
                // The date column is column 1, so hiding it only zeroes its width and keeps the
                // column layout unchanged.
                return ColumnWidths[(int)Columns.Date] != 0;
            }

            set
            {
                if (value != ShowDate)
                {
                    ColumnWidths[(int)Columns.Date] = value ? (1.0 / NumColumns) : 0;
                    // The date column's visibility is announced under the property name
                    // "ShowDate".
                    FirePropertyChanged("ShowDate");
                    UpdateShowDateToolStripMenuItem();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets or sets the date display format
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Date Format")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DateFormat.Long)]
        public DateFormat DateDisplayFormat
        {
            get
            {
                return m_dateDisplayFormat;
            }

            set
            {
                if (m_dateDisplayFormat != value)
                {
                    m_dateDisplayFormat = value;
                    FirePropertyChanged("DateDisplayFormat");
                    UpdateDateFormatToolStripMenuItems();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets the format string
        /// </summary>
        internal string UnixTimeFormatString
        {
            get { return m_unixTimeFormatString; }
        }

        /// <summary>
        /// Gets or sets the display format
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Time Format")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(HourFormat.Minutes)]
        public HourFormat TimeDisplayFormat
        {
            get
            {
                return m_timeDisplayFormat;
            }

            set
            {
                if (m_timeDisplayFormat != value)
                {
                    m_timeDisplayFormat = value;
                    FirePropertyChanged("TimeDisplayFormat");
                    // The format string is rebuilt before SetDirty, so the next redraw uses the
                    // new format.
                    UpdateTimeFormatString();
                    UpdateTimeFormatToolStripMenuItems();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets the format string
        /// </summary>
        internal string TimeFormatString
        {
            get { return m_timeFormatString; }
        }

        /// <summary>
        /// Gets or sets the display format
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Unix Time Format")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(UnixTimeFormat.Time24Hour)]
        public UnixTimeFormat UnixTimeDisplayFormat
        {
            get
            {
                return m_unixTimeFormat;
            }

            set
            {
                if (m_unixTimeFormat != value)
                {
                    m_unixTimeFormat = value;
                    FirePropertyChanged("UnixTimeDisplayFormat");
                    // The 12-hour format adds " tt" after the fraction; 24-hour uses HH without an
                    // AM/PM marker.
                    UpdateUnixTimeFormatString();
                    UpdateUnixTimeFormatToolStripMenuItems();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets the active channel
        /// </summary>
        public QuantifiedName Active
        {
            // This and the members below forward directly to m_singleConfiguration, so they throw
            // if called after Dispose has nulled it.
            get { return m_singleConfiguration.Active; }
        }

        /// <summary>
        /// A signal that the active channel has changed
        /// </summary>
        public event EventHandler ActiveNameChanged
        {
            add
            {
                m_singleConfiguration.ActiveNameChanged += value;
            }

            remove
            {
                m_singleConfiguration.ActiveNameChanged -= value;
            }
        }

        /// <summary>
        /// Determines if a channel is displayed
        /// </summary>
        /// <param name="key">Raw channel name</param>
        /// <returns>True if the channel is displayed</returns>
        public bool IsDisplayed(QuantifiedName key)
        {
            return m_singleConfiguration.IsDisplayed(key);
        }

        /// <summary>
        /// Gets the configuration limit
        /// </summary>
        public int Limit
        {
            get { return m_singleConfiguration.Limit; }
        }

        /// <summary>
        /// Gets the configuration channel list
        /// </summary>
        public IList<QuantifiedName> Names
        {
            get { return m_singleConfiguration.Names; }
        }

        /// <summary>
        /// Gets the displayed names, which may differ from the source names
        /// </summary>
        internal IList<QuantifiedName> DisplayedNames
        {
            get { return m_singleConfiguration.DisplayedNames; }
        }

        /// <summary>
        /// The channel selection has changed
        /// </summary>
        public event EventHandler NamesChanged
        {
            add
            {
                m_singleConfiguration.NamesChanged += value;
            }

            remove
            {
                m_singleConfiguration.NamesChanged -= value;
            }
        }

        /// <summary>
        /// Checks to see if the specified channel name passes the filter
        /// </summary>
        /// <param name="name">Raw name to check</param>
        /// <returns>True on pass</returns>
        public bool PassesFilter(QuantifiedName name)
        {
            // Only Time and TimeUTC channels are accepted; OnDataSelectionsSet and the order
            // handler apply the same test inline.
            return name.Quantity == Quantity.Time || name.Quantity == Quantity.TimeUTC;
        }

        /// <summary>
        /// Drag enter
        /// </summary>
        /// <param name="e">Drag Event args</param>
        void IDisplayDropTarget.DragEnter(DragEventArgs e)
        {
            // Determine the effect
            m_dragEffect = e.Data.GetDataPresent("Tbx_DragChannels") ? DragDropEffects.Copy : DragDropEffects.None;

            // Assign effect
            e.Effect = m_dragEffect;
        }

        /// <summary>
        /// Drag over
        /// </summary>
        /// <param name="e">Drag Event args</param>
        void IDisplayDropTarget.DragOver(DragEventArgs e)
        {
            // Assign effect
            e.Effect = m_dragEffect;
        }

        /// <summary>
        /// Drag leave
        /// </summary>
        void IDisplayDropTarget.DragLeave()
        {
            // Reset drag enter
            m_dragEffect = DragDropEffects.None;
        }

        /// <summary>
        /// Drop an event
        /// </summary>
        /// <param name="e">Drag event args</param>
        void IDisplayDropTarget.Drop(DragEventArgs e)
        {
            // Get user data
            var data = e.Data.GetData("Tbx_DragChannels") as System.IO.Stream;

            // Enumerate names
            foreach (var name in ControlDragDrop.GetNames(data))
            {
                // Get the quantified name
                var qn = new QuantifiedName(name);

                // Determine if the channel passes the filter
                if (PassesFilter(qn))
                {
                    // If the channel isn't duplicated, add it
                    if (!Names.Contains(qn))
                    {
                        // Add the channel
                        Names.Add(qn);
                    }
                }
            }
        }

        /// <summary>
        /// Updates of the toolstrip menu items
        /// </summary>
        private void UpdateToolStripMenuItems()
        {
            // Each of these writes to a menu item field, so this must run only after
            // OnCreateContextMenu has created them.
            UpdateShowChannelNameToolStripMenuItem();
            UpdateShowDateToolStripMenuItem();
            UpdateTimeFormatToolStripMenuItems();
            UpdateDateFormatToolStripMenuItems();
            UpdateUnixTimeFormatToolStripMenuItems();
        }

        /// <summary>
        /// Update the show channel name menu item
        /// </summary>
        private void UpdateShowChannelNameToolStripMenuItem()
        {
            // Assign property
            m_showChannelNameToolStripMenuItem.Checked = ShowChannelName;
        }

        /// <summary>
        /// Update the show date menu item
        /// </summary>
        private void UpdateShowDateToolStripMenuItem()
        {
            // Assign property
            m_showDateToolStripMenuItem.Checked = ShowDate;
        }

        /// <summary>
        /// Update the time format
        /// </summary>
        private void UpdateTimeFormatToolStripMenuItems()
        {
            // Assign properties
            m_timeFormatSecondsToolStripMenuItem.Checked = m_timeDisplayFormat == HourFormat.Seconds;
            // Exactly one time format item is checked at a time, matching the current enum value.
            m_timeFormatMinutesToolStripMenuItem.Checked = m_timeDisplayFormat == HourFormat.Minutes;
            m_timeFormatHoursToolStripMenuItem.Checked = m_timeDisplayFormat == HourFormat.Hours;
            m_timeFormatDaysToolStripMenuItem.Checked = m_timeDisplayFormat == HourFormat.Days;
        }

        /// <summary>
        /// Update the date format
        /// </summary>
        private void UpdateDateFormatToolStripMenuItems()
        {
            // Assign properties
            m_dateFormatShortToolStripMenuItem.Checked = m_dateDisplayFormat == DateFormat.Short;
            // DateFormat.None leaves both date items unchecked.
            m_dateFormatLongToolStripMenuItem.Checked = m_dateDisplayFormat == DateFormat.Long;
        }

        /// <summary>
        /// Update the unix time format
        /// </summary>
        private void UpdateUnixTimeFormatToolStripMenuItems()
        {
            // Assign properties
            m_unixTime12HourToolStripMenuItem.Checked = m_unixTimeFormat == UnixTimeFormat.Time12Hour;
            // Exactly one of the two Unix time items is checked at a time.
            m_unixTime24HourToolStripMenuItem.Checked = m_unixTimeFormat == UnixTimeFormat.Time24Hour;
        }

        /// <summary>
        /// Update the format string
        /// </summary>
        private void UpdateUnixTimeFormatString()
        {
            // Generate the format precision based on current data
            var precision = new StringBuilder().Append('f', m_timePrecision).ToString();

            // Check for 12h
            if (m_unixTimeFormat == UnixTimeFormat.Time12Hour)
            {
                // Assign a display format
                m_unixTimeFormatString = string.Format("hh:mm:ss.{0} tt", precision);
            }
            else
            {
                // Assign a display format
                m_unixTimeFormatString = string.Format("HH:mm:ss.{0}", precision);
            }
        }

        /// <summary>
        /// Update the format string
        /// </summary>
        private void UpdateTimeFormatString()
        {
            // Generate the format precision based on current data
            var precision = new StringBuilder().Append('f', m_timePrecision).ToString();

            // Check the hour format
            switch (m_timeDisplayFormat)
            {
                // With Seconds and a precision of 3, the format is just "fff", so only the
                // fractional digits come from this string.
                case HourFormat.Seconds:
                    // Assign a display format
                    m_timeFormatString = string.Format("{0}", precision);
                    break;

                // With a precision of 3, this yields "ss.fff", for example "07.250".
                case HourFormat.Minutes:
                    // Assign a display format
                    m_timeFormatString = string.Format("ss.{0}", precision);
                    break;

                // With a precision of 3, this yields "mm:ss.fff".
                case HourFormat.Hours:
                    // Assign a display format
                    m_timeFormatString = string.Format("mm:ss.{0}", precision);
                    break;

                // Days still formats with HH, so the string itself carries no day count.
                case HourFormat.Days:
                    // Assign a display format
                    m_timeFormatString = string.Format("HH:mm:ss.{0}", precision);
                    break;
            }
        }

        /// <summary>
        /// Called to init the control
        /// </summary>
        protected override void OnInit()
        {
            // Callout
            base.OnInit();

            // Col 1
            m_headerEntry = new TimeChannelEntry(this, true)
            {
                Color = BackColor,
                Caption = "Channel",
                Date = "Date",
                Time = "Time"
            };

            // Update ui
            UpdateUi();
        }

        /// <summary>
        /// Update the ui elements
        /// </summary>
        private void UpdateUi()
        {
            // Update toolstrip menu items
            UpdateToolStripMenuItems();

            // Update format strings
            UpdateUnixTimeFormatString();
            // The format strings are built here because OnInit and loading both run before any
            // value has been formatted.
            UpdateTimeFormatString();
        }

        /// <summary>
        /// Get object data
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected override void OnGetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, and OnLoadObjectData reads it back in the same
            // order.
            base.OnGetObjectData(info, context);

            // Formats
            info.AddValue(PersistDateFormat, m_dateDisplayFormat);
            // Format enums are stored as objects and read back with GetValue using the same keys,
            // so these key constants must stay in step with OnLoadObjectData.
            info.AddValue(PersistTimeFormat, m_timeDisplayFormat);
            info.AddValue(PersistUnixTimeFormat, m_unixTimeFormat);

            // Get sorted channels
            var values = new List<string>();

            // Enumerate
            foreach (var name in m_singleConfiguration.Names)
            {
                // Names are joined with ';', so a name containing ';' would split into separate
                // channels when loaded.
                values.Add(name.ToString());
            }

            // Persist
            info.AddValue(PersistSelectedChannels, string.Join(";", values.ToArray()));

            // Default
            DataAnalysis.SortOrder sortOrder = DataAnalysis.SortOrder.Ascending;

            // Determine is sorted
            var sorted = m_singleConfiguration.Ordering as IDefaultOrdering;

            // Check sorted
            if (sorted != null)
            {
                // Assign order
                sortOrder = sorted.DefaultSortOrder;
            }

            // Add to store
            info.AddValue(PersistSortOrder, (int)sortOrder);
        }

        /// <summary>
        /// Set object data
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected override void OnLoadObjectData(SerializationInfo info, StreamingContext context)
        {
            // Callout
            base.OnLoadObjectData(info, context);

            // Date format
            m_dateDisplayFormat = (DateFormat)info.GetValue(PersistDateFormat, typeof(DateFormat));

            // Migrate to new version
            if (m_dateDisplayFormat == DateFormat.None)
            {
                // A stored DateFormat.None is converted into a zero-width date column plus the
                // Long format, so None never stays in m_dateDisplayFormat after loading.
                ColumnWidths[(int)Columns.Date] = 0;

                // Show long
                m_dateDisplayFormat = DateFormat.Long;
            }

            // Time format
            m_timeDisplayFormat = (HourFormat)info.GetValue(PersistTimeFormat, typeof(HourFormat));

            // Unix time format
            m_unixTimeFormat = (UnixTimeFormat)info.GetValue(PersistUnixTimeFormat, typeof(UnixTimeFormat));

            // Capture channels
            var channels = new List<QuantifiedName>();

            // Get the selected channels
            var csv = info.GetString(PersistSelectedChannels);

            // Check for data
            if (!string.IsNullOrEmpty(csv))
            {
                // Split
                foreach (var name in csv.Split(';'))
                {
                    // Each piece of the split string becomes its own QuantifiedName; an empty
                    // string skips this loop entirely, so no empty name is created.
                    channels.Add(new QuantifiedName(name));
                }
            }

            // Initialize sort order
            DataAnalysis.SortOrder? sortOrder = null;

            // Try and get the value
            try
            {
                // A missing sort-order entry throws SerializationException; it is caught here so
                // that sortOrder stays null and the channels get sorted ascending below.
                sortOrder = (DataAnalysis.SortOrder)info.GetInt32(PersistSortOrder);
            }
            catch (SerializationException)
            {
                // This is a migration to the new component
            }

            // Check if null
            if (sortOrder == null)
            {
                // Default to ascending
                sortOrder = DataAnalysis.SortOrder.Ascending;

                // Sort the channels
                channels.Sort();
            }

            // Initialize
            m_singleConfiguration = new SingleConfiguration<QuantifiedName>(ChannelLimit, channels, sortOrder.Value);

            // Capture events
            m_singleConfiguration.Ordering.OrderChanged += m_singleConfiguration_Ordering_OrderChanged;

            // Update ui
            UpdateUi();
        }

        /// <summary>
        /// Create the context menu
        /// </summary>
        protected override void OnCreateContextMenu()
        {
            // Callout
            base.OnCreateContextMenu();

            // Add the separator
            LayoutSubMenu.DropDownItems.Add(new ToolStripSeparator());

            // Show channel name
            {
                // Create menu
                m_showChannelNameToolStripMenuItem = new ToolStripMenuItem("Show Channel Name", null, (s, e) => ShowChannelName = !ShowChannelName);

                // Add to menu
                LayoutSubMenu.DropDownItems.Add(m_showChannelNameToolStripMenuItem);
            }

            // Show date
            {
                // Create menu
                m_showDateToolStripMenuItem = new ToolStripMenuItem("Show Date", null, (s, e) => ShowDate = !ShowDate);

                // Add to menu
                LayoutSubMenu.DropDownItems.Add(m_showDateToolStripMenuItem);
            }

            // Time format
            var hourMenu = new ToolStripMenuItem("Time Format");
            // The format submenus go on the top-level context menu, while the show-column items go
            // under LayoutSubMenu.
            ContextMenuStrip.Items.Add(hourMenu);

            // Seconds
            {
                // Create menu
                m_timeFormatSecondsToolStripMenuItem = new ToolStripRadioCheckMenuItem("&ss", null, (s, e) => TimeDisplayFormat = HourFormat.Seconds);

                // Add to menu
                hourMenu.DropDownItems.Add(m_timeFormatSecondsToolStripMenuItem);
            }

            // Minutes
            {
                // Create menu
                m_timeFormatMinutesToolStripMenuItem = new ToolStripRadioCheckMenuItem("&mm:ss", null, (s, e) => TimeDisplayFormat = HourFormat.Minutes);

                // Add to menu
                hourMenu.DropDownItems.Add(m_timeFormatMinutesToolStripMenuItem);
            }

            // Hours
            {
                // Create menu
                m_timeFormatHoursToolStripMenuItem = new ToolStripRadioCheckMenuItem("&hh::mm:ss", null, (s, e) => TimeDisplayFormat = HourFormat.Hours);

                // Add to menu
                hourMenu.DropDownItems.Add(m_timeFormatHoursToolStripMenuItem);
            }

            // Days
            {
                // Create menu
                m_timeFormatDaysToolStripMenuItem = new ToolStripRadioCheckMenuItem("&dd hh:mm:ss", null, (s, e) => TimeDisplayFormat = HourFormat.Days);

                // Add to menu
                hourMenu.DropDownItems.Add(m_timeFormatDaysToolStripMenuItem);
            }

            // Unix Time format
            var unixTimeMenu = new ToolStripMenuItem("Unix Time Format");
            // The Unix time menu selects between the 12-hour and 24-hour format strings.
            ContextMenuStrip.Items.Add(unixTimeMenu);

            // 12 hour
            {
                // Create menu
                m_unixTime12HourToolStripMenuItem = new ToolStripRadioCheckMenuItem("&12 Hour", null, (s, e) => UnixTimeDisplayFormat = UnixTimeFormat.Time12Hour);

                // Add to menu
                unixTimeMenu.DropDownItems.Add(m_unixTime12HourToolStripMenuItem);
            }

            // 24 hour
            {
                // Create menu
                m_unixTime24HourToolStripMenuItem = new ToolStripRadioCheckMenuItem("&24 Hour", null, (s, e) => UnixTimeDisplayFormat = UnixTimeFormat.Time24Hour);

                // Add to menu
                unixTimeMenu.DropDownItems.Add(m_unixTime24HourToolStripMenuItem);
            }

            // Date format
            var dateMenu = new ToolStripMenuItem("Unix Date Format");
            // This menu sets DateDisplayFormat, which is the same property the Date column uses.
            ContextMenuStrip.Items.Add(dateMenu);

            // Date Short
            {
                // Create menu
                m_dateFormatShortToolStripMenuItem = new ToolStripRadioCheckMenuItem("&Short", null, (s, e) => DateDisplayFormat = DateFormat.Short);

                // Add to menu
                dateMenu.DropDownItems.Add(m_dateFormatShortToolStripMenuItem);
            }

            // Date Long
            {
                // Create menu
                m_dateFormatLongToolStripMenuItem = new ToolStripRadioCheckMenuItem("&Long", null, (s, e) => DateDisplayFormat = DateFormat.Long);

                // Add to menu
                dateMenu.DropDownItems.Add(m_dateFormatLongToolStripMenuItem);
            }

            // Add the separator
            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            // Font
            ContextMenuStrip.Items.Add(new ToolStripMenuItem("&Font...", null, OnChooseFont));

            // Update toolstrip items
            UpdateToolStripMenuItems();
        }

        /// <summary>
        /// Call to assign new ADM
        /// </summary>
        protected override void OnADMSet()
        {
            // Hook configuration changes
            ADM.TimePrecisionChanged += ADM_TimePrecisionChanged;

            // Force first
            ADM_TimePrecisionChanged(null, null);
        }

        /// <summary>
        /// Call to cleanup when Administrator unassigned
        /// </summary>
        protected override void OnADMCleanup()
        {
            // Unhook configuration changes
            ADM.TimePrecisionChanged -= ADM_TimePrecisionChanged;
        }

        /// <summary>
        /// Set the data selections
        /// </summary>
        protected override void OnDataSelectionsSet()
        {
            // Enumerate selections
            foreach (var dataSelection in DataSelections)
            {
                // Enumerate channels, if they pass the filter, emit
                dataSelection.ChannelNames = m_singleConfiguration.Names.Where(name => name.Quantity == Quantity.Time || name.Quantity == Quantity.TimeUTC);
            }

            // Cleanup entries
            CleanUpEntries();
        }

        /// <summary>
        /// Call to cleanup when Selection changes
        /// </summary>
        protected override void OnDataSelectionsCleanup()
        {
            // Clear entries
            CleanUpEntries();
        }

        /// <summary>
        /// Gets the entries to display
        /// </summary>
        protected override IEnumerable<RowEntry> Entries
        {
            // Entries are rebuilt only when m_entriesDirty is set, but the time values are
            // refreshed on every get.
            get
            {
                // Get the selection in variable for readability
                var selection = DataSelections.SingleOrDefault();

                // Check current selection
                if (m_entriesDirty)
                {
                    // Cleanup if needed
                    CleanUpEntries();

                    // Flip dirty
                    m_entriesDirty = false;

                    // Check header
                    if (ShowHeader)
                    {
                        // Add header entry
                        m_entries.Add(m_headerEntry);
                    }

                    // Watch active found
                    bool foundActive = false;

                    // Check selection
                    if (selection != null)
                    {
                        // Through channels
                        foreach (var channel in selection.Channels)
                        {
                            // Create entry
                            var entry = new TimeChannelEntry(this, false)
                            {
                                Channel = channel
                            };

                            // Add the entry
                            m_entries.Add(entry);

                            // Check selection
                            if (entry.Name == m_singleConfiguration.Active)
                            {
                                // Select it
                                entry.IsSelected = true;

                                // Got the selected active
                                foundActive = true;
                            }
                        }
                    }
                    else
                    {
                        // Through channels
                        foreach (var source in m_singleConfiguration.Names)
                        {
                            // Create entry
                            var entry = new TimeChannelEntry(this, false)
                            {
                                Color = BackColor,
                                Caption = source.Name,
                                Name = source,
                                Date = "No Value",
                                Time = "No Value"
                            };

                            // Add the entry
                            m_entries.Add(entry);

                            // Check selection
                            if (entry.Name == m_singleConfiguration.Active)
                            {
                                // Select it
                                entry.IsSelected = true;

                                // Got the selected active
                                foundActive = true;
                            }
                        }
                    }

                    // Check found active
                    if (!foundActive && m_entries.Count > (ShowHeader ? 1 : 0))
                    {
                        // Check this is a header row, header is only index zero
                        if (ShowHeader && m_selectedEntryIndex == 0)
                        {
                            // Move to the next index
                            m_selectedEntryIndex++;
                        }

                        // If > last actual index move to the last actual index
                        if (m_selectedEntryIndex >= m_entries.Count)
                        {
                            // Move to the last actual index
                            m_selectedEntryIndex = m_entries.Count - 1;
                        }

                        // Check for header
                        if (!m_entries[m_selectedEntryIndex].IsHeader)
                        {
                            // Select a row
                            m_entries[m_selectedEntryIndex].IsSelected = true;
                        }
                    }
                }

                // Check for data
                if (selection != null)
                {
                    // Determine the reference time
                    var utc = selection.RealTime && !Paused ? selection.EndTime : selection.StartTime + Task.Cursor;

                    // Through entries
                    foreach (var entry in m_entries)
                    {
                        // Check header entry
                        if (!entry.IsHeader)
                        {
                            // Update entry
                            entry.Update(utc);
                        }
                    }
                }

                // Get entries
                return m_entries.Cast<RowEntry>();
            }
        }

        /// <summary>
        /// Gets the channel ordering
        /// </summary>
        public IOrdering<QuantifiedName> ChannelOrdering
        {
            // MoveChannel depends on this ordering; its indices count channels only, without the
            // header row.
            get { return m_singleConfiguration.Ordering; }
        }

        /// <summary>
        /// Cleanup entries
        /// </summary>
        private void CleanUpEntries()
        {
            // Through entries
            foreach (var entry in m_entries)
            {
                // Null out stuff
                entry.Channel = null;
            }

            // Cleanup
            m_entries.Clear();

            // Mark dirty
            m_entriesDirty = true;
        }

        /// <summary>
        /// Handle the selected row changing
        /// </summary>
        /// <param name="rowEntry">Selected row entry</param>
        protected override void OnSelectRow(RowEntry rowEntry)
        {
            // Callout
            base.OnSelectRow(rowEntry);

            // Typed entry
            TimeChannelEntry entry = (TimeChannelEntry)rowEntry;

            // Get single configuration
            m_singleConfiguration.Active = entry.Name;

            // Store index for later recouping
            m_selectedEntryIndex = m_entries.IndexOf(entry);
        }

        /// <summary>
        /// Handle the show header changing
        /// </summary>
        protected override void OnShowHeaderChanged()
        {
            // Check for updated index
            if (ShowHeader)
            {
                // Move one down
                m_selectedEntryIndex++;
            }
            else if (m_selectedEntryIndex > 0)
            {
                // Move one up
                m_selectedEntryIndex--;
            }

            // Cleanup
            CleanUpEntries();

            // Callout
            base.OnShowHeaderChanged();
        }

        /// <summary>
        /// Handle when the control back color changes
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnBackColorChanged(EventArgs e)
        {
            // Check timechannelentry
            if (m_headerEntry != null)
            {
                // Update the back color
                m_headerEntry.Color = BackColor;
            }

            // Callout
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// Called to present preview key down
        /// </summary>
        /// <param name="e">Preview event args</param>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            // Brackets and Delete are marked as input keys so that OnKeyDown receives them, rather
            // than the framework treating them as dialog or navigation keys.
            if (e.KeyValue == s_leftBraceKey || e.KeyValue == s_rightBraceKey)
            {
                // Marking the key as an input key here is what lets OnKeyDown see it.
                e.IsInputKey = true;
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Delete is claimed as an input key so the control removes the selected channel
                // itself.
                e.IsInputKey = true;
            }
            else
            {
                // Callout
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// Called to handle key down
        /// </summary>
        /// <param name="e">Key event args</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyValue is compared with the VkKeyScan result for the bracket character, so the key
            // matched follows the active keyboard layout rather than a fixed Keys value.
            if (e.KeyValue == s_leftBraceKey)
            {
                // Setting Handled keeps the base handler from also acting on the bracket key.
                e.Handled = true;

                // Move
                MoveChannel(true);
            }
            else if (e.KeyValue == s_rightBraceKey)
            {
                // The right bracket moves the channel down one place in the ordering.
                e.Handled = true;

                // Move
                MoveChannel(false);
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Delete is consumed even when nothing can be removed, such as when the header row
                // or no row is selected.
                e.Handled = true;

                // Get selected entry
                var entry = (TimeChannelEntry)SelectedRow;

                // Check for entry
                if (entry != null && !entry.IsHeader)
                {
                    // Removing the name from the configuration is what takes the row out; the
                    // entries are rebuilt through the configuration's events rather than edited
                    // here.
                    m_singleConfiguration.Names.Remove(entry.Name);
                }
            }
            else
            {
                // Callout
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Called to move the channel
        /// </summary>
        /// <param name="up">Direction</param>
        private void MoveChannel(bool up)
        {
            // Check for ordering
            if (ChannelOrdering != null)
            {
                // Get selected entry
                var entry = (TimeChannelEntry)SelectedRow;

                // Validate
                if (entry != null)
                {
                    // Get current index
                    int index = m_entries.IndexOf(entry);

                    // Check header
                    if (ShowHeader)
                    {
                        // Normalize
                        index--;
                    }

                    // Check up
                    if (up)
                    {
                        // Move up
                        index--;
                    }
                    else
                    {
                        // Move down
                        index++;
                    }

                    // Check in bounds
                    if (index >= 0 && index < ChannelOrdering.Count)
                    {
                        // Move name
                        ChannelOrdering.Move(entry.Name, index);
                    }
                }
            }
        }

        /// <summary>
        /// Detect time precision change
        /// </summary>
        /// <param name="sender">Souce of event</param>
        /// <param name="e">Event args</param>
        private void ADM_TimePrecisionChanged(object sender, EventArgs e)
        {
            // Get latest configuration
            int precision = ADM.TimePrecision;

            // Check for precision change
            if (precision != m_timePrecision)
            {
                // Save precision
                m_timePrecision = precision;

                // Update format string
                UpdateUnixTimeFormatString();
                // Both format strings embed m_timePrecision, so both are rebuilt whenever it
                // changes.
                UpdateTimeFormatString();

                // Mark dirty
                SetDirty();
            }
        }

        /// <summary>
        /// Handle the channel order changing
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event args</param>
        private void m_singleConfiguration_Ordering_OrderChanged(object sender, EventArgs e)
        {
            // Enumerate selections
            foreach (var dataSelection in DataSelections)
            {
                // Reassign the filtered channels in their new order
                dataSelection.ChannelNames = m_singleConfiguration.Names.Where(name => name.Quantity == Quantity.Time || name.Quantity == Quantity.TimeUTC);
            }

            // Notify
            FirePropertyChanged("Names");

            // Rebuild entries
            CleanUpEntries();

            // Mark dirty
            SetDirty();
        }
    }
}
