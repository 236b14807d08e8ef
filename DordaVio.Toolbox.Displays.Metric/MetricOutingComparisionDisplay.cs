/*
 * Shows a metric table that compares outings, built on the shared metric display base. The
 * constructor either creates an OutingComparisonMetricTable or reads one from serialized data
 * under "MetricDisplay". Init then merges the type's styles, binds the control to itself and gives
 * the table to the base class. GetObjectData writes the base flag and then the table under the
 * same key.
 */
using DordaVio.Toolbox.Metrics;
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows;

namespace DordaVio.Toolbox.Displays
{
    [Serializable()]
    [Display("Metric Outing Report", LicenseLevel.AdvancedAnalysis)]
    [ToolboxBitmap(typeof(MetricOutingComparisionDisplay), "metric outing.png")]
    [ConfigurationPageReference(typeof(MetricSelectionConfigurationPage))]
    public sealed class MetricOutingComparisionDisplay : MetricDisplay, IDisplay, ISerializable
    {
        #region constructor
        public MetricOutingComparisionDisplay() : base()
        {
            // Assigned before Init, which hands it to MetricTable.
            m_table = new OutingComparisonMetricTable();
            Init();
        }

        private MetricOutingComparisionDisplay(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            m_table = (OutingComparisonMetricTable)info.GetValue("MetricDisplay", typeof(OutingComparisonMetricTable));
            Init();
        }
        #endregion
        #region static constructor and constants
        static MetricOutingComparisionDisplay()
        {
            // Makes WPF use the default style keyed by this type; the style dictionary below is
            // loaded once and shared by all instances.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricOutingComparisionDisplay), new FrameworkPropertyMetadata(typeof(MetricOutingComparisionDisplay)));

            s_metricOutingComparisonDisplayControlStyles = new ResourceDictionary() { Source = new Uri(MetricOutingComparisonDisplayStylesFilePath, UriKind.RelativeOrAbsolute) };
        }

        private static readonly string ComponentModulePath = "/DordaVio.Toolbox.Displays.Metric";
        private static readonly string MetricOutingComparisonDisplayStylesFilePath = ComponentModulePath + ";component/Styles/MetricOutingComparisonDisplayStyles.xaml";
        private static readonly ResourceDictionary s_metricOutingComparisonDisplayControlStyles;
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_sourceChangedEventsArgs = new System.ComponentModel.PropertyChangedEventArgs("Source");
        #endregion
        #region private methods
        private void Init()
        {
            Resources.MergedDictionaries.Add(s_metricOutingComparisonDisplayControlStyles);
            DataContext = this;
            MetricTable = m_table;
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
        /// <summary>
        /// Exposed as a general ITaskSource, unlike the lap and between-event displays, which cast
        /// it to ISingleDataSelectionSource.
        /// </summary>
        public ITaskSource Source 
        {
            get { return m_table.TaskSource; }
            set
            {
                // No equality check, so assigning the same source still raises a change.
                m_table.TaskSource = value;
                OnPropertyChanged(s_sourceChangedEventsArgs);
            }
        }

        public override Toolbox.MetricPropertyFactory MetricProperties { get { return m_table.MetricPropertyFactory; } }
        #endregion
        #region private properties
        protected override string DisplayName
        {
            get { return "Metric Outing Report"; }
        }
        #endregion
        #region internal properties and fields
        private readonly OutingComparisonMetricTable m_table;
        #endregion   
    }
}
