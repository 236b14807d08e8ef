/*
 * Shows, in a templated DataGrid, the export statuses held by the MetricExportEngine that is
 * registered for the current source's underlying Source. UpdateDisplayContents drives the refresh.
 * It runs when the control loads, when the source raises SourceChanged, when the Source property
 * is reassigned and when IsDisplayVisible changes. Each refresh first clears the engine and the
 * grid binding, then looks the engine up again in the static MetricExportEngine.Instances
 * dictionary. The nine column flags are written with a version number through ISerializable and
 * read back by the private serialization constructor.
 */
using Qualefen.UI;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Controls;
using DordaVio.Toolbox.Displays;
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.Export.Metrics.Displays
{
    #region Template parts

    // OnApplyTemplate casts the template child with this name to DataGrid and binds its
    // ItemsSource, so the control template must provide a DataGrid under this name.
    [TemplatePart(Name = PART_Grid, Type = typeof(DataGrid))]

    #endregion
    #region class MetricExportStatusDisplay : Display, IDisplay, ISerializable, IDisposable

    /// <summary>
    /// Displays the current status of metric exports optionally specific to a given <see cref="ConfigurationDataSource"/>.
    /// </summary>
    [Display("Metric Export Status", LicenseLevel.Professional), Serializable, ToolboxBitmap(typeof(MetricExportStatusDisplay), "MetricExportStatusDisplay.png")]
    public class MetricExportStatusDisplay : Display, IDisplay, ISerializable, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="MetricExportStatusDisplay"/> instance.
        /// </summary>
        public MetricExportStatusDisplay() : base(true)
        {
            // The dictionary is built once in the static constructor and merged into every
            // instance's resources, so all instances share the same styles.
            Resources.MergedDictionaries.Add(s_metricsExportStatusDisplayStyles);

            // Bindings in the template resolve against the control itself, so they can reach the
            // Show* flags and the two commands directly.
            DataContext = this;
            // The first lookup runs once the control is in the visual tree, because an engine may
            // have been registered after construction.
            Loaded += MetricsExportStatusDisplay_Loaded;

            // Both commands are created once here and exposed through get-only properties, so
            // bindings always see the same command instances.
            ClearCompleted = new SimpleCommand(OnClearCompleted);
            CopyFilePathToClipboard = new SimpleCommand<string>(OnCopyFilePathToClipboard);
        }

        /// <summary>
        /// Creates a <see cref="MetricExportStatusDisplay"/> from serialised data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to load data from.</param>
        /// <param name="context">The <see cref="StreamingContext"/> of the data.</param>
        private MetricExportStatusDisplay(SerializationInfo info, StreamingContext context) : this()
        {
            // The version is read before any flag. SerializationInfo.GetInt32 throws
            // SerializationException if the key is absent.
            var version = info.GetInt32(s_persistenceVersionName);

            // Data written by a newer format is rejected outright instead of being partly read.
            if (version > s_currentVersion)
            {
                throw new PersistenceVersionTooNewException();
            }

            // Newer versions have already thrown, so this branch runs only when the stored version
            // equals 1. A lower version keeps the field initializer defaults, for example ShowGrid
            // true and ShowFilePath false.
            if(version >= s_currentVersion)
            {
                //added in version 1
                m_showGrid = info.GetBoolean("ShowGrid");
                m_showName = info.GetBoolean("ShowName");
                m_showTriggerType = info.GetBoolean("ShowTriggerType");
                m_showOuting = info.GetBoolean("ShowOuting");
                m_showFilePath = info.GetBoolean("ShowFilePath");
                m_showFormat = info.GetBoolean("ShowFormat");
                m_showQueuedTime = info.GetBoolean("ShowQueuedTime");
                m_showCompletedTime = info.GetBoolean("ShowCompletedTime");
                m_showStatus = info.GetBoolean("ShowStatus");
            }
        }

        #endregion //Constructors

        #region ISerialisable implementation

        /// <summary>
        /// The keys written here must match the keys the serialization constructor reads. The
        /// version is written first so a reader can reject the data before reading the flags.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if(info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue(s_persistenceVersionName, s_currentVersion); //always save latest version

            //added in version 1
            info.AddValue("ShowGrid", m_showGrid);
            info.AddValue("ShowName", m_showName);
            info.AddValue("ShowTriggerType", m_showTriggerType);
            info.AddValue("ShowOuting", m_showOuting);
            info.AddValue("ShowFilePath", m_showFilePath);
            info.AddValue("ShowFormat", m_showFormat);
            info.AddValue("ShowQueuedTime", m_showQueuedTime);
            info.AddValue("ShowCompletedTime", m_showCompletedTime);
            info.AddValue("ShowStatus", m_showStatus);
        }

        #endregion //ISerialisable implementation

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing, the Loaded handler is detached, so later loads no longer trigger a
        /// refresh.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                Loaded -= MetricsExportStatusDisplay_Loaded;
            }
        }

        #endregion //IDisposable

        #region Display properties

        #region Source

        /// <summary>
        /// The setter moves the SourceChanged subscription from the old source to the new one, so
        /// only the current source triggers refreshes. Assigning the same instance does nothing,
        /// and assigning null leaves the grid cleared.
        /// </summary>
        public ISource Source
        {
            get { return m_source; }
            set
            {
                if (m_source != value)
                {
                    if (m_source != null)
                    {
                        m_source.SourceChanged -= m_source_SourceChanged;
                    }

                    m_source = value;

                    if (m_source != null)
                    {
                        m_source.SourceChanged += m_source_SourceChanged;
                    }
                    UpdateDisplayContents();
                }
            }
        }
        #endregion //Source

        /// <summary>
        /// Setting false clears the engine and the grid binding. Setting true again looks the
        /// engine up afresh rather than reusing the previous one.
        /// </summary>
        public bool IsDisplayVisible
        {
            get
            {
                return m_isDisplayVisible;
            }
            set
            {
                if(value != m_isDisplayVisible)
                {
                    m_isDisplayVisible = value;
                    UpdateDisplayContents();
                }                
            }
        }

        /// <summary>
        /// Each Show* setter raises OnPropertyChanged only when the value actually changes, so
        /// bindings are notified once per real change. These setters do not refresh the grid
        /// contents.
        /// </summary>
        public bool ShowGrid
        {
            get { return m_showGrid; }
            set
            {
                if (value != m_showGrid)
                {
                    m_showGrid = value;
                    OnPropertyChanged(nameof(ShowGrid));
                }
            }
        }

        public bool ShowName
        {
            get { return m_showName; }
            set
            {
                if (value != m_showName)
                {
                    m_showName = value;
                    OnPropertyChanged(nameof(ShowName));
                }
            }
        }

        public bool ShowTriggerType
        {
            get { return m_showTriggerType; }
            set
            {
                if (value != m_showTriggerType)
                {
                    m_showTriggerType = value;
                    OnPropertyChanged(nameof(ShowTriggerType));
                }
            }
        }

        public bool ShowOuting
        {
            get { return m_showOuting; }
            set
            {
                if (value != m_showOuting)
                {
                    m_showOuting = value;
                    OnPropertyChanged(nameof(ShowOuting));
                }
            }
        }

        public bool ShowFilePath
        {
            get { return m_showFilePath; }
            set
            {
                if (value != m_showFilePath)
                {
                    m_showFilePath = value;
                    OnPropertyChanged(nameof(ShowFilePath));
                }
            }
        }

        public bool ShowFormat
        {
            get { return m_showFormat; }
            set
            {
                if (value != m_showFormat)
                {
                    m_showFormat = value;
                    OnPropertyChanged(nameof(ShowFormat));
                }
            }
        }

        public bool ShowQueuedTime
        {
            get { return m_showQueuedTime; }
            set
            {
                if (value != m_showQueuedTime)
                {
                    m_showQueuedTime = value;
                    OnPropertyChanged(nameof(ShowQueuedTime));
                }
            }
        }

        public bool ShowCompletedTime
        {
            get { return m_showCompletedTime; }
            set
            {
                if (value != m_showCompletedTime)
                {
                    m_showCompletedTime = value;
                    OnPropertyChanged(nameof(ShowCompletedTime));
                }
            }
        }

        public bool ShowStatus
        {
            get { return m_showStatus; }
            set
            {
                if (value != m_showStatus)
                {
                    m_showStatus = value;
                    OnPropertyChanged(nameof(ShowStatus));
                }
            }
        }
        #endregion //Display properties

        #region Commands

        #region ClearCompleted

        public SimpleCommand ClearCompleted { get; }

        private void OnClearCompleted()
        {
            // Does nothing when no engine was found for the current source or the display is
            // hidden.
            m_exportEngine?.ClearCompleted();
        }
        
        #endregion //ClearCompleted

        #region CopyFilePathToClipboard

        public SimpleCommand<string> CopyFilePathToClipboard { get; }

        private void OnCopyFilePathToClipboard(string filePath)
        {
            // A null or empty path is ignored, so the clipboard is never overwritten with empty
            // text.
            if (!string.IsNullOrEmpty(filePath))
            {
                Clipboard.SetText(filePath);
            }
        }

        #endregion //CopyFilePathToClipboard

        #endregion //Commands

        #region Overrides of Control

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template child is fetched again each time the template is applied. The grid is
            // bound to whatever engine the last refresh found, or to null if none.
            m_grid = (DataGrid)GetTemplateChild(PART_Grid);
            m_grid.ItemsSource = m_exportEngine?.Statuses;
        }

        #endregion

        private void MetricsExportStatusDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDisplayContents();
        }

        private void m_source_SourceChanged(object sender, EventArgs e)
        {
            UpdateDisplayContents();
        }

        private void UpdateDisplayContents()
        {
            CleanupDisplayContents();
            // The lookup runs only while the display is visible and the source exposes a non-null
            // Source. Otherwise the state cleared just above remains.
            if (IsDisplayVisible && m_source?.Source != null)
            {
                // get the export engine
                MetricExportEngine.Instances.TryGetValue(m_source.Source, out m_exportEngine);

                //update the Grid
                if (m_grid != null)
                {
                    // If the template has not been applied yet, m_grid is null and OnApplyTemplate
                    // performs the binding later using m_exportEngine. When TryGetValue misses, it
                    // sets m_exportEngine to null, so the grid shows no rows.
                    m_grid.ItemsSource = m_exportEngine?.Statuses;
                }
            }
        }

        private void CleanupDisplayContents()
        {
            // Clearing comes first in every refresh, so a failed lookup or a hidden display never
            // leaves a stale engine bound to the grid.
            m_exportEngine = null;
            if (m_grid != null)
            {
                m_grid.ItemsSource = null;
            }
        }

        #region Field

        /// <summary>
        /// These initializers are the defaults for new instances and for streams whose stored
        /// version is below 1. Four column flags start false-less: ShowFilePath, ShowFormat,
        /// ShowQueuedTime and ShowCompletedTime differ, with only the first three starting hidden.
        /// </summary>
        private bool m_isDisplayVisible = true;

        private bool m_showGrid = true;
        private bool m_showName = true;
        private bool m_showTriggerType = true;
        private bool m_showOuting = true;
        private bool m_showFilePath;
        private bool m_showFormat;
        private bool m_showQueuedTime;
        private bool m_showCompletedTime = true;
        private bool m_showStatus = true;

        /// <summary>
        /// Null until OnApplyTemplate runs. UpdateDisplayContents and CleanupDisplayContents check
        /// for null before touching it.
        /// </summary>
        private DataGrid m_grid;
        private ISource m_source;
        /// <summary>
        /// Refreshes always reset this from the static engine dictionary, so it reflects only the
        /// current source's Source.
        /// </summary>
        private MetricExportEngine m_exportEngine;

        #endregion //Field

        #region Static fields

        /// <summary>
        /// The currently supported version.
        /// </summary>
        private const int s_currentVersion = 1;

        /// <summary>
        /// The key to use to store the version in persistence.
        /// </summary>
        private const string s_persistenceVersionName = "MetricsExportStatusDisplayVersion";

        /// <summary>
        /// Name shared by the TemplatePart attribute and the GetTemplateChild lookup, keeping the
        /// two in step.
        /// </summary>
        private const string PART_Grid = "PART_Grid";

        /// <summary>
        /// Contains the styles and such for the control.
        /// </summary>
        private static ResourceDictionary s_metricsExportStatusDisplayStyles;

        #endregion //Static fields

        /// <summary>
        /// Runs once per type, before any instance exists. It makes the default style key this
        /// control's own type and loads the shared style dictionary that every constructor merges
        /// in.
        /// </summary>
        static MetricExportStatusDisplay()
        {
            // We want the control's default style key to inherit the style of the base Display class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricExportStatusDisplay), new FrameworkPropertyMetadata(typeof(MetricExportStatusDisplay)));
            // The relative URI refers to a XAML resource compiled into the named assembly. It is
            // resolved once here, and the result is shared by every instance.
            s_metricsExportStatusDisplayStyles = new ResourceDictionary {Source = new Uri("/DordaVio.Toolbox.Export.Metrics;component/Displays/MetricExportStatusDisplayStyles.xaml", UriKind.RelativeOrAbsolute)};
        }
    }

    #endregion //MetricsExportStatusDisplay
}
