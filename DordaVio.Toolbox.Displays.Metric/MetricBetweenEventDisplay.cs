/*
 * Shows a metric table computed between a start event and an end event, and lets the user pick
 * those two events in a modal dialog. Both constructors first obtain a BetweenEventsMetricTable,
 * either new or read from serialized data under the "MetricDisplay" key. Only then do they call
 * Init, which merges the shared styles, makes the control its own data context, hands the table to
 * the base class and builds the two-entry header. The SelectEvents command opens the dialog,
 * writes an accepted choice back to the table and rebuilds the header when either event name
 * differs afterwards. Serialization writes the base flag first, then the table under the same key
 * the constructor reads.
 */
using Qualefen.UI;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Metrics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows;

namespace DordaVio.Toolbox.Displays
{
    [Serializable()]
    [Display("Metric Between Event", LicenseLevel.AdvancedAnalysis)]
    [ToolboxBitmap(typeof(MetricBetweenEventDisplay), "metric event.png")]
    [ConfigurationPageReference(typeof(MetricSelectionConfigurationPage))]
    public sealed class MetricBetweenEventDisplay : MetricDisplay, IDisplay, ISerializable
    {
        #region constructor
        public MetricBetweenEventDisplay() : base()
        {
            // The table must exist before Init runs, because Init reads its event names and passes
            // it to MetricTable.
            m_table = new BetweenEventsMetricTable();
            Init();
        }

        private MetricBetweenEventDisplay(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData; the cast throws if the stored
            // object is of another type.
            m_table = (BetweenEventsMetricTable)info.GetValue("MetricDisplay", typeof(BetweenEventsMetricTable));
            Init();
        }
        #endregion
        #region static constructor and constants
        static MetricBetweenEventDisplay()
        {
            // Makes WPF look up the default style keyed by this type rather than the one for the
            // base type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricBetweenEventDisplay), new FrameworkPropertyMetadata(typeof(MetricBetweenEventDisplay)));
            // Runs once per type, so every instance merges this same dictionary object in Init.
            s_metricBetweenEventDisplayControlStyles = new ResourceDictionary() { Source = new Uri(MetricBetweenEventDisplayStylesFilePath, UriKind.RelativeOrAbsolute) };
        }

        private static readonly string ComponentModulePath = "/DordaVio.Toolbox.Displays.Metric";
        private static readonly string MetricBetweenEventDisplayStylesFilePath = ComponentModulePath + ";component/Styles/MetricBetweenEventDisplayStyles.xaml";
        private static readonly ResourceDictionary s_metricBetweenEventDisplayControlStyles;
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_sourceChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("Source");
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_metricHeaderTextChangedEventsArgs = new System.ComponentModel.PropertyChangedEventArgs("MetricHeaderText");
        /// <summary>
        /// Placeholder used only by Init when a stored event name is null or empty.
        /// </summary>
        private const string s_noEventString = "<No Event>";
        #endregion
        #region private methods
        private void Init()
        {
            Resources.MergedDictionaries.Add(s_metricBetweenEventDisplayControlStyles);
            DataContext = this;
            MetricTable = m_table;

            SelectEvents = new SimpleCommand(ShowEventsSelectionMenu);

            // Example: StartEventName "" and EndEventName "Pit" give the header ["<No Event>",
            // "Pit"].
            UpdateMetricHeaderText(string.IsNullOrEmpty(m_table.StartEventName) ? s_noEventString : m_table.StartEventName, string.IsNullOrEmpty(m_table.EndEventName) ? s_noEventString : m_table.EndEventName);
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info, context);
            info.AddValue("MetricDisplay", m_table);
        }

        /// <summary>
        /// Displays the events selection menu
        /// </summary>
        private void ShowEventsSelectionMenu()
        {
            // Captured before the dialog so that the header is rebuilt only when the table's names
            // really changed.
            string start = m_table.StartEventName;
            string end = m_table.EndEventName;

            EventSelectionViewModel result = new EventSelectionViewModel(m_table.DataSelectionItems)
            {
                StartEvent = m_table.StartEventName,
                EndEvent = m_table.EndEventName,
            };

            EventsSelection diag = new EventsSelection
            {
                DataContext = result,
            };

            // The dialog's owner is set to the window handle hosting this display, so the dialog
            // opens over that window.
            var host = (System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this);
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(diag);
            helper.Owner = host.Handle;
            // ShowDialog returns a nullable bool; null is treated like cancel and leaves the table
            // unchanged.
            if (diag.ShowDialog().GetValueOrDefault())
            {
                m_table.SetEvents(result.StartEvent, result.EndEvent);
            }

            if (!string.Equals(start, m_table.StartEventName) || !string.Equals(end, m_table.EndEventName))
            {
                UpdateMetricHeaderText(m_table.StartEventName, m_table.EndEventName);
            }
        }

        /// <summary>
        /// Always assigns a new list, so the setter's reference check passes and a MetricHeaderText
        /// change is always raised.
        /// </summary>
        private void UpdateMetricHeaderText(string startEventName, string endEventName)
        {
            MetricHeaderText = new List<string>
            {
                startEventName,
                endEventName,
            };
        }
        #endregion
        #region public methods

        #endregion
        #region public properties
        public ISingleDataSelectionSource Source
        {
            get { return m_table.TaskSource as ISingleDataSelectionSource; }
            set
            {
                m_table.TaskSource = value;
                // No equality check, so assigning the same source still raises a change.
                OnPropertyChanged(s_sourceChangedEventArgs);
            }
        }

        public override Toolbox.MetricPropertyFactory MetricProperties { get { return m_table.MetricPropertyFactory; } }

        public SimpleCommand SelectEvents { get; private set; }
        #endregion
        #region private properties
        public List<string> MetricHeaderText
        {
            get { return m_regionHeaderText; }
            set { if (value != m_regionHeaderText) { m_regionHeaderText = value; OnPropertyChanged(s_metricHeaderTextChangedEventsArgs); } }
        }
        List<string> m_regionHeaderText = new List<string>();
        protected override string DisplayName
        {
            get { return "Metric Between Event"; }
        }
        #endregion
        #region internal properties and fields

        private BetweenEventsMetricTable m_table;

        #endregion
    }
}
