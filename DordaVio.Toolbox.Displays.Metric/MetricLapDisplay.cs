/*
 * Shows a metric table per time region under a "Lap Number" header, and lets the user pause its
 * updates locally by mouse or keyboard. Each constructor obtains the TimeRegionsMetricTable before
 * Init runs. Init merges the shared styles, binds the control to itself, hands the table to the
 * base class, sets the header and arranges for keyboard focus on first load. MinimumDuration and
 * Source pass through to the table and raise change notifications. A left mouse press only pauses,
 * while P toggles the pause; both act only when the table allows a local pause.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays
{
    [Serializable()]
    [Display("Metric Overview Report", LicenseLevel.AdvancedAnalysis)]
    [ToolboxBitmap(typeof(MetricLapDisplay), "metric overview.png")]
    [ConfigurationPageReference(typeof(MetricSelectionConfigurationPage))]
    public sealed class MetricLapDisplay : MetricDisplay, IDisplay, ISerializable
    {
        #region constructor
        public MetricLapDisplay() : base()
        {
            m_table = new TimeRegionsMetricTable();
            Init();
        }

        private MetricLapDisplay(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
            // The key must match the one written in GetObjectData; the cast throws on a stored
            // object of another type.
            m_table = (TimeRegionsMetricTable)info.GetValue("MetricDisplay", typeof(TimeRegionsMetricTable));
            Init();
        }
        #endregion
        #region static constructor and constants
        static MetricLapDisplay()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricLapDisplay), new FrameworkPropertyMetadata(typeof(MetricLapDisplay)));

            s_metricLapDisplayControlStyles = new ResourceDictionary() { Source = new Uri(MetricLapDisplayStylesFilePath, UriKind.RelativeOrAbsolute) };
        }

        private static readonly string ComponentModulePath = "/DordaVio.Toolbox.Displays.Metric";
        private static readonly string MetricLapDisplayStylesFilePath = ComponentModulePath + ";component/Styles/MetricLapDisplayStyles.xaml";
        private static readonly ResourceDictionary s_metricLapDisplayControlStyles;
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_minimumDurationChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("MinimumDuration");
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_sourceChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("Source");
        #endregion
        #region private methods
        private void Init()
        {
            Resources.MergedDictionaries.Add(s_metricLapDisplayControlStyles);
            DataContext = this;
            MetricTable = m_table;
            SetMetricHeaderText();
            // Taking focus on load lets the P shortcut work without a click first.
            Loaded += MetricLapDisplay_Loaded;
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info, context);
            info.AddValue("MetricDisplay", m_table);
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
                // No equality check, so assigning the same source still raises a change.
                m_table.TaskSource = value;
                OnPropertyChanged(s_sourceChangedEventArgs);
            }
        }
        public MinimumTimeRegionDuration MinimumDuration
        {
            get { return m_table.MinimumDuration; }
            set
            {
                // An unchanged value raises no notification.
                if (value != m_table.MinimumDuration)
                {
                    m_table.MinimumDuration = value;
                    OnPropertyChanged(s_minimumDurationChangedEventArgs);
                }
            }
        }
        /// <summary>
        /// Set once in Init; the private setter raises no change notification.
        /// </summary>
        public List<string> MetricHeaderText { get; private set; }
        public override Toolbox.MetricPropertyFactory MetricProperties { get { return m_table.MetricPropertyFactory; } }

        protected override string DisplayName
        {
            get { return "Metric Overview Report"; }
        }
        #endregion
        #region private properties
        #endregion
        #region internal properties and fields
        private readonly TimeRegionsMetricTable m_table;
        #endregion   

        private void SetMetricHeaderText()
        {
            MetricHeaderText = new List<string>
            {
                "Lap Number",
            };
        }

        private void MetricLapDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this);
            // Unsubscribing means focus is taken only on the first Loaded, not when the control
            // loads again.
            Loaded -= MetricLapDisplay_Loaded;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Preview handling sees presses anywhere inside the display before child elements do;
            // a click only pauses and never resumes.
            if (e.ChangedButton == MouseButton.Left && m_table.CanLocalPause && !m_table.IsLocalPause)
            {
                m_table.IsLocalPause = true;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Skipped when the key was already handled or any modifier is held, so only a plain P
            // toggles the pause.
            if(!e.Handled && Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.P && m_table.CanLocalPause)
            {
                m_table.IsLocalPause = !m_table.IsLocalPause;
            }
        }
    }
}
