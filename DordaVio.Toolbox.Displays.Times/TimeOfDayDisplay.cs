using DordaVio.Toolbox.Displays.GridDisplay;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays.Times
{
    /// <summary>
    /// Displays the time of day of the data selections as a timestamp.
    /// </summary>
    [Serializable]
    [Display("Time Of Day", LicenseLevel.Professional)]
    [System.Drawing.ToolboxBitmap(typeof(TimeOfDayDisplay), @"TimeOfDay.bmp")]
    public sealed class TimeOfDayDisplay : BaseGridDisplay, ISerializable, INotifyPropertyChanged, IDisplay
    {
        /// <summary>
        /// Gets or sets the data source assigned to this display.
        /// </summary>
        /// <value>
        /// The data source assigned to this display.
        /// </value>
        public ITaskSource Source
        {
            get { return this.TaskSource; }
            set { this.TaskSource = value; }
        }

        /// <summary>
        /// The columns provided by the display.
        /// </summary>
        private enum Columns
        {
            /// <summary>
            /// The data selection caption/identifier (if shown)
            /// </summary>
            Outing,
            /// <summary>
            /// The date (if <see cref="ShowDate"/> is set)
            /// </summary>
            Date,
            /// <summary>
            /// The value.
            /// </summary>
            Value
        }

        /// <summary>
        /// The number of columns provided by the display.
        /// </summary>
        private const int NumColumns = 3;

        private string m_timeFormatString;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOfDayDisplay"/> class.
        /// </summary>
        public TimeOfDayDisplay()
            : base(NumColumns)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOfDayDisplay"/> class.
        /// </summary>
        /// <param name="info">The serialization information containing the serialized representation of the object.</param>
        /// <param name="context">The streaming context.</param>
        public TimeOfDayDisplay(SerializationInfo info, StreamingContext context)
            : base(NumColumns, info, context)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the outing column is shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if [show outing]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(true)]
        public bool ShowOuting
        {
            get { return ColumnWidths[(int)Columns.Outing] != 0; }
            set
            {
                // The guard prevents a redundant property change, menu refresh and SetDirty when
                // the value is unchanged.
                if (value != ShowOuting)
                {
                    // A width of zero is what hides the column, and the getter relies on that. A
                    // shown column takes a third of the width.
                    ColumnWidths[(int)Columns.Outing] = value ? 1 / 3.0 : 0;
                    FirePropertyChanged("ShowOuting");
                    UpdateShowOutingToolStripMenuItem();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the date is shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if [show date]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(true)]
        public bool ShowDate
        {
            get { return ColumnWidths[(int)Columns.Date] != 0; }
            set
            {
                if (value != ShowDate)
                {
                    // The same width rule as ShowOuting: zero hides the date column.
                    ColumnWidths[(int)Columns.Date] = value ? 1 / 3.0 : 0;
                    FirePropertyChanged("ShowDate");
                    UpdateShowDateToolStripMenuItem();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Defines the date display format to use.
        /// </summary>
        public enum DateFormat
        {
            /// <summary>
            /// Do not display the date
            /// </summary>
            None,
            /// <summary>
            /// Display the date in short form
            /// </summary>
            Short,
            /// <summary>
            /// Display the date in long form.
            /// </summary>
            Long
        }

        /// <summary>
        /// Defines the time display format to use.
        /// </summary>
        public enum HourFormat
        {
            /// <summary>
            /// Use the 12 hour system.
            /// </summary>
            Time12Hour,
            /// <summary>
            /// Use the 24 hour system.
            /// </summary>
            Time24Hour,
            /// <summary>
            /// Use the raw format.
            /// </summary>
            Raw
        }

        private DateFormat m_dateDisplayFormat = DateFormat.Long;

        /// <summary>
        /// Gets or sets the date display format.
        /// </summary>
        /// <value>
        /// The date display format.
        /// </value>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Date Format")]
        [DefaultValue(DateFormat.Long)]
        public DateFormat DateDisplayFormat
        {
            get { return m_dateDisplayFormat; }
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

        private HourFormat m_timeDisplayFormat = HourFormat.Time24Hour;

        /// <summary>
        /// Gets or sets the time display format.
        /// </summary>
        /// <value>
        /// The time display format.
        /// </value>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Time Format")]
        [DefaultValue(HourFormat.Time24Hour)]
        public HourFormat TimeDisplayFormat
        {
            get { return m_timeDisplayFormat; }
            set
            {
                if (m_timeDisplayFormat != value)
                {
                    m_timeDisplayFormat = value;

                    FirePropertyChanged("TimeDisplayFormat");

                    // update the 'show date' value
                    // based on the time format.
                    if (value == HourFormat.Raw)
                    {
                        // Raw has no calendar date, so the date column is hidden. The ShowDate
                        // setter also refreshes the menu item, but only when the value actually
                        // changes, which is why the other branch refreshes the item explicitly to
                        // re-enable it.
                        ShowDate = false;
                    }
                    else
                    {
                        UpdateShowDateToolStripMenuItem();
                    }

                    // The time format string is rebuilt because the 12 hour and 24 hour patterns
                    // differ.
                    UpdateTimeFormatString();
                    UpdateTimeFormatToolStripMenuItems();

                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Called when the display is initialized.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();

            // The header row reuses the entry type, with its column captions stored as the values.
            m_headerEntry = new TimeOfDayEntry(this, true)
            {
                Caption = "Outing",
                Date = "Date",
                Time = "Time"
            };
            // Syncs the menu checks and builds the format string from the current precision and
            // time format.
            UpdateUi();
        }

        /// <summary>
        /// Updates visuals.
        /// </summary>
        private void UpdateUi()
        {
            UpdateToolStripMenuItems();
            UpdateTimeFormatString();
        }

        /// <summary>
        /// Populates the <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// with the display's settings.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the
        /// serialized object data.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains
        /// contextual information about the source or destination.</param>
        protected override void OnGetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.OnGetObjectData(info, context);

            info.AddValue("dateFormat", m_dateDisplayFormat);
            info.AddValue("timeFormat", m_timeDisplayFormat);
        }

        /// <summary>
        /// Initiates custom de-serialization.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to read the data from.</param>
        /// <param name="context">The source (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) of this serialization.</param>
        protected override void OnLoadObjectData(SerializationInfo info, StreamingContext context)
        {
            base.OnLoadObjectData(info, context);

            m_dateDisplayFormat = (DateFormat)info.GetValue("dateFormat", typeof(DateFormat));
            // A stored None is not kept as a format. It hides the date column instead and falls
            // back to Long, so in memory the format is only ever Short or Long and None means a
            // zero column width.
            if (m_dateDisplayFormat == DateFormat.None) { ColumnWidths[(int)Columns.Date] = 0; m_dateDisplayFormat = DateFormat.Long; }

            // This is set directly rather than through the property, so no events fire during
            // loading. UpdateUi then brings the menus and the format string in line.
            m_timeDisplayFormat = (HourFormat)info.GetValue("timeFormat", typeof(HourFormat));

            // update misc UI
            UpdateUi();
        }

        private List<TimeOfDayEntry> m_entries = new List<TimeOfDayEntry>();
        private bool m_entriesDirty = true;

        private TimeOfDayEntry m_headerEntry;

        /// <summary>
        /// Gets the entries to render.
        /// </summary>
        /// <value>
        /// The entries.
        /// </value>
        protected override IEnumerable<RowEntry> Entries
        {
            get
            {
                if (m_entriesDirty)
                {
                    CleanUpEntries();

                    // Must come after CleanUpEntries, which sets the flag back to true. Clearing
                    // it first would make every read rebuild the list.
                    m_entriesDirty = false;

                    // The header is always the first entry, so the rows follow it in SortOrder.
                    if (ShowHeader) { m_entries.Add(m_headerEntry); }

                    foreach (int index in SortOrder)
                    {
                        var item = DataSelections[index];

                        var entry = new TimeOfDayEntry(this, false)
                        {
                            DataSelection = item,
                        };

                        m_entries.Add(entry);
                    }
                }

                // perform an update
                if (Task != null)
                {
                    bool paused = Paused;
                    long cursor = Task.Cursor;

                    foreach (TimeOfDayEntry entry in m_entries)
                    {
                        // The header has no data selection and keeps its fixed captions, so it is
                        // never updated.
                        if (!entry.IsHeader) { entry.Update(paused, cursor); }
                    }
                }

                return m_entries.Cast<RowEntry>();
            }
        }

        /// <summary>
        /// Cleans up entries.
        /// </summary>
        private void CleanUpEntries()
        {
            // Clearing DataSelection unhooks each entry's CaptionChanged and ColorChanged
            // handlers. Without it, discarded entries would keep calling SetDirty on this display.
            foreach (TimeOfDayEntry entry in m_entries) { entry.DataSelection = null; }

            m_entries.Clear();
            // Marks the list for a rebuild on the next read of Entries.
            m_entriesDirty = true;
        }

        /// <summary>
        /// Called when show header changed.
        /// </summary>
        protected override void OnShowHeaderChanged()
        {
            CleanUpEntries();

            base.OnShowHeaderChanged();
        }

        /// <summary>
        /// Called when data selections set.
        /// </summary>
        protected override void OnDataSelectionsSet()
        {
            CleanUpEntries();
        }

        /// <summary>
        /// Called when data selections cleaned up.
        /// </summary>
        protected override void OnDataSelectionsCleanup()
        {
            CleanUpEntries();
        }

        /// <summary>
        /// Called when [create context menu].
        /// </summary>
        protected override void OnCreateContextMenu()
        {
            base.OnCreateContextMenu();

            #region Layout

            LayoutSubMenu.DropDownItems.Add(new ToolStripSeparator());
            // The menu fields created here are later read by the Update...ToolStripMenuItem
            // methods.
            m_showOutingToolStripMenuItem = new ToolStripMenuItem("Show Outing", null, delegate(object s, EventArgs e) { ShowOuting = !ShowOuting; });
            LayoutSubMenu.DropDownItems.Add(m_showOutingToolStripMenuItem);
            m_showDateToolStripMenuItem = new ToolStripMenuItem("Show Date", null, delegate(object s, EventArgs e) { ShowDate = !ShowDate; });
            LayoutSubMenu.DropDownItems.Add(m_showDateToolStripMenuItem);


            var timeFormatToolStripMenuItem = new ToolStripMenuItem("Time Format");
            ContextMenuStrip.Items.Add(timeFormatToolStripMenuItem);
            m_timeFormat12HourToolStripMenuItem = new ToolStripRadioCheckMenuItem("&12 Hour", null, delegate(object sender, EventArgs e) { TimeDisplayFormat = HourFormat.Time12Hour; });
            timeFormatToolStripMenuItem.DropDownItems.Add(m_timeFormat12HourToolStripMenuItem);
            m_timeFormat24HourToolStripMenuItem = new ToolStripRadioCheckMenuItem("&24 Hour", null, delegate(object sender, EventArgs e) { TimeDisplayFormat = HourFormat.Time24Hour; });
            timeFormatToolStripMenuItem.DropDownItems.Add(m_timeFormat24HourToolStripMenuItem);
            timeFormatToolStripMenuItem.DropDownItems.Add("-");
            m_timeFormatRawToolStripMenuItem = new ToolStripRadioCheckMenuItem("&Raw", null, delegate(object sender, EventArgs e) { TimeDisplayFormat = HourFormat.Raw; });
            timeFormatToolStripMenuItem.DropDownItems.Add(m_timeFormatRawToolStripMenuItem);


            var dataFormatToolStripMenuItem = new ToolStripMenuItem("Date Format");
            ContextMenuStrip.Items.Add(dataFormatToolStripMenuItem);
            m_dateFormatShortToolStripMenuItem = new ToolStripRadioCheckMenuItem("&Short", null, delegate(object sender, EventArgs e) { DateDisplayFormat = DateFormat.Short; });
            dataFormatToolStripMenuItem.DropDownItems.Add(m_dateFormatShortToolStripMenuItem);
            m_dateFormatLongToolStripMenuItem = new ToolStripRadioCheckMenuItem("&Long", null, delegate(object sender, EventArgs e) { DateDisplayFormat = DateFormat.Long; });
            dataFormatToolStripMenuItem.DropDownItems.Add(m_dateFormatLongToolStripMenuItem);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            ContextMenuStrip.Items.Add(new ToolStripMenuItem("&Font...", null, OnChooseFont));

            #endregion
        }

        #region Tick+Date Display Formats

        /// <summary>
        /// Updates tool strip menu items.
        /// </summary>
        private void UpdateToolStripMenuItems()
        {
            UpdateShowOutingToolStripMenuItem();
            UpdateShowDateToolStripMenuItem();
            UpdateTimeFormatToolStripMenuItems();
            UpdateDateFormatToolStripMenuItems();
        }

        /// <summary>
        /// Updates <see cref="m_showOutingToolStripMenuItem"/>.
        /// </summary>
        private void UpdateShowOutingToolStripMenuItem()
        {
            // These update methods dereference the menu fields, so they may only run after
            // OnCreateContextMenu has assigned them.
            m_showOutingToolStripMenuItem.Checked = ShowOuting;
        }

        /// <summary>
        /// Updates <see cref="m_showDateToolStripMenuItem"/>.
        /// </summary>
        private void UpdateShowDateToolStripMenuItem()
        {
            m_showDateToolStripMenuItem.Checked = ShowDate;
            // Showing a date is meaningless in Raw mode, so the toggle is disabled there.
            m_showDateToolStripMenuItem.Enabled = (TimeDisplayFormat != HourFormat.Raw);
        }

        /// <summary>
        /// Updates the time format tool strip menu items.
        /// </summary>
        private void UpdateTimeFormatToolStripMenuItems()
        {
            m_timeFormat12HourToolStripMenuItem.Checked = m_timeDisplayFormat == HourFormat.Time12Hour;
            m_timeFormat24HourToolStripMenuItem.Checked = m_timeDisplayFormat == HourFormat.Time24Hour;
            m_timeFormatRawToolStripMenuItem.Checked = m_timeDisplayFormat == HourFormat.Raw;
        }

        private ToolStripMenuItem m_showOutingToolStripMenuItem;
        private ToolStripMenuItem m_showDateToolStripMenuItem;
        private ToolStripMenuItem m_timeFormat12HourToolStripMenuItem;
        private ToolStripMenuItem m_timeFormat24HourToolStripMenuItem;
        private ToolStripMenuItem m_timeFormatRawToolStripMenuItem;
        private ToolStripMenuItem m_dateFormatShortToolStripMenuItem;
        private ToolStripMenuItem m_dateFormatLongToolStripMenuItem;


        /// <summary>
        /// Updates the date format tool strip menu items.
        /// </summary>
        private void UpdateDateFormatToolStripMenuItems()
        {
            m_dateFormatShortToolStripMenuItem.Checked = m_dateDisplayFormat == DateFormat.Short;
            m_dateFormatLongToolStripMenuItem.Checked = m_dateDisplayFormat == DateFormat.Long;
        }

        #endregion

        #region Details

        /// <summary>
        /// Called when the attached ADM is set.
        /// </summary>
        protected override void OnADMSet()
        {
            // The handler is a method, so the equal delegate built in OnADMCleanup removes this
            // subscription.
            ADM.TimePrecisionChanged += new EventHandler(ADM_TimePrecisionChanged);
            // Picks up the ADM's current precision at once instead of waiting for the first change
            // event.
            OnTimePrecisionChanged();
        }

        /// <summary>
        /// Called when the attached ADM is cleaned up.
        /// </summary>
        protected override void OnADMCleanup()
        {
            ADM.TimePrecisionChanged -= new EventHandler(ADM_TimePrecisionChanged);
        }

        /// <summary>
        /// Handles the TimePrecisionChanged event of the ADM control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ADM_TimePrecisionChanged(object sender, EventArgs e)
        {
            OnTimePrecisionChanged();
        }

        /// <summary>
        /// Starts at 3, so an ADM that reports 3 triggers no rebuild. The format string is already
        /// built for 3 by UpdateUi.
        /// </summary>
        private int m_timePrecision = 3;

        /// <summary>
        /// Called when the time precision has changed.
        /// </summary>
        private void OnTimePrecisionChanged()
        {
            var newTimePrecision = ADM.TimePrecision;

            // Only a real change rebuilds the format and repaints.
            if (newTimePrecision != m_timePrecision)
            {
                m_timePrecision = newTimePrecision;

                UpdateTimeFormatString();

                SetDirty();
            }
        }

        /// <summary>
        /// Updates the time format string based on the time precision.
        /// </summary>
        private void UpdateTimeFormatString()
        {
            // Builds one 'f' per digit of precision. For example, a precision of 3 gives "fff", so
            // the format becomes "HH:mm:ss.fff", or "hh:mm:ss.fff tt" for the 12 hour clock. Raw
            // time does not use this string, so any non-12-hour format takes the 24 hour branch.
            string format = new StringBuilder().Append('f', m_timePrecision).ToString();

            if (m_timeDisplayFormat == HourFormat.Time12Hour)
            {
                // produce 12 hour clock time string
                m_timeFormatString = string.Format("hh:mm:ss.{0} tt", format);
            }
            else
            {
                // produce 24 hour clock time string
                m_timeFormatString = string.Format("HH:mm:ss.{0}", format);
            }
        }

        internal string TimeFormatString { get { return m_timeFormatString; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDisplayVisible { get; set; }

        #endregion

        /// <summary>
        /// Called when back color has changed.
        /// </summary>
        /// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
        protected override void OnBackColorChanged(EventArgs e)
        {
            // The header entry exists only after OnInit, so before that there is nothing to
            // recolour. Its colour follows the display background.
            if (m_headerEntry != null) { m_headerEntry.Color = this.BackColor; }
            base.OnBackColorChanged(e);
        }
    }

    internal class TimeOfDayEntry : RowEntry
    {
        public TimeOfDayEntry(TimeOfDayDisplay display, bool isHeader)
            : base(isHeader)
        {
            m_display = display;
            // These are placeholders shown until the first Update, or for a header until captions
            // are assigned. The order is Caption, Date, Time, matching the Columns enum.
            Values = new object[] { "-", "-", "No Value" };
        }

        private readonly TimeOfDayDisplay m_display;

        /// <summary>
        /// Indices 0, 1 and 2 must match the Columns enum order: Outing, Date, Value.
        /// </summary>
        public string Caption { get { return Values[0] as string; } set { Values[0] = value; } }
        public string Date { get { return Values[1] as string; } set { Values[1] = value; } }
        public string Time { get { return Values[2] as string; } set { Values[2] = value; } }
        public Color Color { get; set; }

        private DataSelectionDataItem m_dataSelection;

        public DataSelectionDataItem DataSelection
        {
            get { return m_dataSelection; }
            set
            {
                // Unhook from the old selection before hooking the new one, so an entry never
                // listens to two selections. Assigning the same selection again does nothing.
                if (value != m_dataSelection)
                {
                    if (m_dataSelection != null)
                    {
                        m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
                        m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;
                    }

                    m_dataSelection = value;

                    if (m_dataSelection != null)
                    {
                        m_dataSelection.CaptionChanged += m_dataSelection_CaptionChanged;
                        m_dataSelection.ColorChanged += m_dataSelection_ColorChanged;
                        // Copies the current caption and colour at once, since the change events
                        // only report later changes.
                        Caption = m_dataSelection.Caption;
                        Color = m_dataSelection.Color;
                    }
                }
            }
        }

        static DateTime s_epoch = new DateTime(2000, 1, 1);
        static DateTime s_sanityCheck = new DateTime(2005, 1, 1);

        internal void Update(bool paused, long cursor)
        {
            if (m_dataSelection != null)
            {
                // A live source that is not paused shows its latest time. Otherwise the shared
                // cursor is treated as an offset from each selection's own start, so selections
                // with different start times show different clock times for the same cursor.
                long time = (m_dataSelection.RealTime && !paused) ? m_dataSelection.EndTime : (m_dataSelection.StartTime + cursor);

                if (m_display.TimeDisplayFormat != TimeOfDayDisplay.HourFormat.Raw)
                {
                    // The converted seconds are counted from s_epoch.
                    var stamp = s_epoch.AddSeconds(DataAnalysis.Time.ToSeconds(time));

                    // Stamps earlier than s_sanityCheck are shown as "-" in both the date and time
                    // columns rather than as a clock time.
                    bool sane = (stamp >= s_sanityCheck);

                    switch (m_display.DateDisplayFormat)
                    {
                        // Only reachable if the format is set to None through the property,
                        // because loading turns None into Long.
                        case TimeOfDayDisplay.DateFormat.None:
                            Date = string.Empty;
                            break;
                        case TimeOfDayDisplay.DateFormat.Short:
                            Date = sane ? stamp.ToShortDateString() : "-";
                            break;
                        case TimeOfDayDisplay.DateFormat.Long:
                            Date = sane ? stamp.ToLongDateString() : "-";
                            break;
                    }

                    Time = sane ? stamp.ToString(m_display.TimeFormatString) : "-";
                }
                else
                {
                    // Raw mode never shows a date, whatever DateDisplayFormat holds.
                    Date = string.Empty;

                    // Splits the raw value into whole units of Hz and a remainder padded to seven
                    // digits. For example, 123456789 gives "12.3456789" and 5 gives "0.0000005".
                    const long Hz = 10000000;
                    long lh = time / Hz;
                    long rh = time % Hz;
                    Time = string.Format("{0}.{1:D7}", lh, rh);
                }
            }
        }

        void m_dataSelection_CaptionChanged(object sender, EventArgs e)
        {
            Caption = m_dataSelection.Caption;
            // Requests a repaint. The entry list itself stays valid.
            m_display.SetDirty();
        }

        void m_dataSelection_ColorChanged(object sender, EventArgs e)
        {
            Color = m_dataSelection.Color;
            m_display.SetDirty();
        }

        /// <summary>
        /// Paints the entry.
        /// </summary>
        /// <param name="g">The graphics surface to paint to.</param>
        /// <param name="font">The font to use when drawing this entry.</param>
        /// <param name="foreBrush">The brush to use.</param>
        /// <param name="gridPen">The grid pen to use.</param>
        /// <param name="paintRects">The paint rects to use.</param>
        /// <param name="column">The column.</param>
        /// <param name="isPrinting">if set to <c>true</c> this is for printing.</param>
        public override void Paint(System.Drawing.Graphics g, System.Drawing.Font font, System.Drawing.SolidBrush foreBrush, System.Drawing.Pen gridPen, System.Drawing.Rectangle[] paintRects, int column, bool isPrinting)
        {
            var paintRect = paintRects[column];

            if (!IsHeader)
            {
                // The colour swatch goes in the first column with a non-zero width. If the outing
                // column is hidden, it moves to the date or value column.
                if (paintRects.First(r => (r.Width > 0)) == paintRect)
                {
                    // The circle's diameter is the row height, so the text that follows is shifted
                    // right by the same amount.
                    int diameter = paintRect.Height;

                    var oldMode = g.SmoothingMode;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    using (Brush brush = new SolidBrush(Color))
                    {
                        g.DrawEllipse(gridPen, paintRect.X + 1, paintRect.Y + 1, diameter - 2, diameter - 2);
                        g.FillEllipse(brush, paintRect.X + 2, paintRect.Y + 2, diameter - 4, diameter - 4);
                    }

                    // Restores the caller's smoothing mode so later grid lines are not
                    // anti-aliased.
                    g.SmoothingMode = oldMode;

                    paintRect = new Rectangle(paintRect.X + diameter, paintRect.Y, paintRect.Width - diameter, paintRect.Height);
                }
            }

            // Insets the text 4 pixels from the left and 3 from the right, below the grid line.
            paintRect = new Rectangle(paintRect.Left + LeftBorder, paintRect.Y + 1, paintRect.Width - LeftBorder - RightBorder, paintRect.Height - 1);

            if (!isPrinting)
            {
                // The value column, index 2, is right aligned. The other columns are left aligned
                // with ellipsis trimming.
                TextRenderer.DrawText(g, Values[column] as string, font, paintRect, foreBrush.Color, (column != 2) ? s_headerTextFormatFlags : s_valueTextFormatFlags);
            }
            else
            {
                // Printing draws through Graphics.DrawString with the shared string formats
                // instead of TextRenderer.
                g.DrawString(Values[column] as string, font, foreBrush, RectangleF.FromLTRB(paintRect.Left, paintRect.Top, paintRect.Right, paintRect.Bottom), (column != 2) ? s_headerStringFormat : s_valueStringFormat);
            }
        }
    }
}
