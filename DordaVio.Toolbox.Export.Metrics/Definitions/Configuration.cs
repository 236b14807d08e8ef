/*
 * Holds one named metric-export setup. It covers which metrics to export, the file format and
 * layout, which laps and outing properties to include, the auto-export triggers, and how missing
 * metrics and output paths are handled. Each persisted setter compares with the current value,
 * raises its own event and a property-changed notification, and then asks the owning
 * Configurations to fire its persisted-state notice. Several setters also revalidate every
 * sibling, because errors such as duplicate names depend on the whole set. Serialize and
 * Deserialize use one fixed field order behind a leading version number, so the two must change
 * together.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls;
using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Metrics;
using DordaVio.Toolbox.Metrics.Export;

namespace DordaVio.Toolbox.Export.Metrics.Definitions
{
    /// <summary>
    /// Every instance is bound at construction to the Configurations that owns it, and all change
    /// notices and validation are routed through that owner.
    /// </summary>
    public class Configuration : Definition
    {
        #region Fields

        private FileFormat m_fileFormat;
        private LayoutMode m_layoutMode;
        private bool m_autoExportEnabled;
        /// <summary>
        /// When non-null this wins over m_autoExportEnabled in the AutoExportEnabled getter. It is
        /// never serialized, so after a reload the stored flag applies again.
        /// </summary>
        private bool? m_autoExportEnabledOverride;
        private bool m_autoExportOnOutingNumberChange;
        private bool m_autoExportOnLapMarker;
        private ManualExportFilePathMode m_manualExportFilePathMode;
        private MissingMetricsBehavior m_autoExportMissingMetricsBehavior;
        /// <summary>
        /// While true, AutoExportMissingMetricsBehavior reads as Ignore whatever the stored
        /// behavior is. This flag is not serialized either.
        /// </summary>
        private bool m_autoExportAlwaysIgnoreMissingMetrics;
        private MissingMetricsBehavior m_manualExportMissingMetricsBehavior;
        /// <summary>
        /// Mirrors m_autoExportAlwaysIgnoreMissingMetrics for the manual export behavior and is
        /// likewise not written by Serialize.
        /// </summary>
        private bool m_manualExportAlwaysIgnoreMissingMetrics;

        /// <summary>
        /// Written first by Serialize. Deserialize rejects anything higher, and version 1 data has
        /// no LayoutMode.
        /// </summary>
        private const int s_currentVersion = 2;
        /// <summary>
        /// Clipboard data format name shared by copy, paste and CanPasteFromClipboard, so all three
        /// must agree on it.
        /// </summary>
        private const string s_clipboardFormat = "Tbx Metric Export Configuration";

        #endregion

        #region Properties

        /// <summary>
        /// Any add, remove or replace here goes through Metrics_CollectionChanged, which persists
        /// and revalidates. An empty list is a validation error.
        /// </summary>
        public ObservableCollection<QuantifiedName> Metrics { get; } = new ObservableCollection<QuantifiedName>();
        /// <summary>
        /// Named events that trigger auto export. A non-empty list counts as a trigger, alongside
        /// the two trigger flags.
        /// </summary>
        public ObservableCollection<QuantifiedName> AutoExportEvents { get; } = new ObservableCollection<QuantifiedName>();
        #endregion

        #region Constructors

        /// <summary>
        /// The base receives a lambda, so it sees the sibling names as they are when it runs rather
        /// than a snapshot taken now. The collection handlers are hooked here so every later edit
        /// to either list persists and revalidates.
        /// </summary>
        internal Configuration(Configurations configurations)
            : base(configurations, () => configurations.Items.Select(i => i.Name))
        {
            Configurations = configurations;
            Metrics.CollectionChanged += Metrics_CollectionChanged;
            AutoExportEvents.CollectionChanged += AutoExportEvents_CollectionChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The cast means the parent must be a Configurations; any other Definitions type throws
        /// InvalidCastException.
        /// </summary>
        protected override Definition CreateNew(DordaVio.Toolbox.Controls.Definitions.Definitions newParent) => new Configuration((Configurations)newParent);

        #endregion

        #region Events

        #endregion

        #region Event handlers

        #endregion

        #region Types

        #endregion

        #region Public Persisted Properties

        public Configurations Configurations { get; }

        /// <summary>
        /// A rename can create or remove a duplicate name on this item or on a sibling, so the
        /// whole collection is revalidated before the change is persisted.
        /// </summary>
        protected override void OnNameChanged()
        {
            base.OnNameChanged();
            Configurations.Validate();
            Configurations.FirePersistedStateChanged();
        }

        private string m_comment = string.Empty;
        /// <summary>
        /// Null is stored as empty, which keeps the string written by Serialize non-null.
        /// </summary>
        public string Comment
        {
            get => m_comment;
            set
            {
                if (value == null)
                    value = string.Empty;

                if (value != m_comment)
                {
                    m_comment = value;
                    OnCommentChanged();
                }
            }
        }
        public event EventHandler CommentChanged;
        /// <summary>
        /// Comment takes no part in Validate, so a change only notifies and persists.
        /// </summary>
        private void OnCommentChanged()
        {
            CommentChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(Comment));
            Configurations.FirePersistedStateChanged();
        }

        public FileFormat FileFormat
        {
            get => m_fileFormat;
            set
            {
                if (value != m_fileFormat)
                {
                    m_fileFormat = value;
                    OnFileFormatChanged();
                }
            }
        }

        public event EventHandler FileFormatChanged;
        /// <summary>
        /// CanChangeLayout is raised too because its documented meaning depends on the format, so
        /// bindings on it refresh whenever the format changes.
        /// </summary>
        private void OnFileFormatChanged()
        {
            FileFormatChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(FileFormat));
            OnPropertyChanged(nameof(CanChangeLayout));
            Configurations.FirePersistedStateChanged();
        }

        public LayoutMode LayoutMode
        {
            get => m_layoutMode;
            set
            {
                if (m_layoutMode != value)
                {
                    m_layoutMode = value;
                    OnLayoutModeChanged();
                }
            }
        }

        public event EventHandler LayoutModeChanged;
        private void OnLayoutModeChanged()
        {
            LayoutModeChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(LayoutMode));
            Configurations.FirePersistedStateChanged();
        }

        /// <summary>
        /// A format that fixed its own layout would keep LayoutMode saved but not editable; none of
        /// the formats exported here (DordaVio.Toolbox.Metrics' FileFormat) does.
        /// </summary>
        public bool CanChangeLayout => true;

        /// <summary>
        /// New configurations include outing properties and both kinds of partial laps by default.
        /// Deserialize overwrites all three.
        /// </summary>
        private bool m_includeOutingProperties = true;
        public bool IncludeOutingProperties
        {
            get => m_includeOutingProperties;
            set
            {
                if (value != m_includeOutingProperties)
                {
                    m_includeOutingProperties = value;
                    OnIncludeOutingPropertiesChanged();
                }
            }
        }
        public event EventHandler IncludeOutingPropertiesChanged;
        private void OnIncludeOutingPropertiesChanged()
        {
            IncludeOutingPropertiesChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(IncludeOutingProperties));
            Configurations.FirePersistedStateChanged();
        }

        private bool m_includeOutLaps = true;
        public bool IncludeOutLaps
        {
            get => m_includeOutLaps;
            set
            {
                if (value != m_includeOutLaps)
                {
                    m_includeOutLaps = value;
                    OnIncludeOutLapsChanged();
                }
            }
        }
        public event EventHandler IncludeOutLapsChanged;
        private void OnIncludeOutLapsChanged()
        {
            IncludeOutLapsChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(IncludeOutLaps));
            Configurations.FirePersistedStateChanged();
        }

        private bool m_includeInLaps = true;
        public bool IncludeInLaps
        {
            get => m_includeInLaps;
            set
            {
                if (value != m_includeInLaps)
                {
                    m_includeInLaps = value;
                    OnIncludeInLapsChanged();
                }
            }
        }
        public event EventHandler IncludeInLapsChanged;
        private void OnIncludeInLapsChanged()
        {
            IncludeInLapsChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(IncludeInLaps));
            Configurations.FirePersistedStateChanged();
        }

        /// <summary>
        /// The getter returns the override when one is set. The setter compares with that effective
        /// value, stores the new value and drops the override. Example: stored false with override
        /// true reads true; setting true then changes nothing and the override stays, while setting
        /// false stores false and clears the override.
        /// </summary>
        public bool AutoExportEnabled
        {
            get => m_autoExportEnabledOverride ?? m_autoExportEnabled;
            set
            {
                if (value != AutoExportEnabled)
                {
                    m_autoExportEnabled = value;
                    m_autoExportEnabledOverride = null;
                    OnAutoExportEnabledChanged();
                }
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment notifies and revalidates. Assigning null
        /// clears the override and exposes the stored value again.
        /// </summary>
        public bool? AutoExportEnabledOverride
        {
            get => m_autoExportEnabledOverride;
            set
            {
                m_autoExportEnabledOverride = value;
                OnAutoExportEnabledChanged();
            }
        }

        public event EventHandler AutoExportEnabledChanged;
        /// <summary>
        /// Validation follows because enabling auto export brings the output path check and the
        /// trigger check into play.
        /// </summary>
        private void OnAutoExportEnabledChanged()
        {
            AutoExportEnabledChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(AutoExportEnabled));
            Configurations.FirePersistedStateChanged();
            Configurations.Validate();
        }

        private string m_outputFilePathOverride = string.Empty;
        /// <summary>
        /// Null is stored as empty. An empty or blank override means the shared RootPath and
        /// RelativePath of Configurations are checked instead.
        /// </summary>
        public string OutputFilePathOverride
        {
            get => m_outputFilePathOverride;
            set
            {
                if(value == null)
                    value = string.Empty;
                if(value != m_outputFilePathOverride)
                {
                    m_outputFilePathOverride = value;
                    OnOutputFilePathOverrideChanged();
                }
            }
        }
        public event EventHandler OutputFilePathOverrideChanged;
        private void OnOutputFilePathOverrideChanged()
        {
            OutputFilePathOverrideChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(OutputFilePathOverride));
            Configurations.FirePersistedStateChanged();
            // The override path is only checked when auto export or a manual export to the
            // predefined location will use it, so other edits skip revalidation.
            if (AutoExportEnabled || ManualExportFilePathMode == ManualExportFilePathMode.Automatic)
                Configurations.Validate();
        }

        /// <summary>
        /// The getter returns Ignore while the always-ignore flag is set. The setter compares with
        /// that effective value, and any real change clears the flag. Example: with the flag set,
        /// assigning Ignore is a no-op and the flag stays, while assigning another value stores it
        /// and clears the flag.
        /// </summary>
        public MissingMetricsBehavior AutoExportMissingMetricsBehavior
        {
            get => m_autoExportAlwaysIgnoreMissingMetrics
                ? MissingMetricsBehavior.Ignore
                : m_autoExportMissingMetricsBehavior;
            set
            {
                if(value != AutoExportMissingMetricsBehavior)
                {
                    m_autoExportMissingMetricsBehavior = value;
                    m_autoExportAlwaysIgnoreMissingMetrics = false;
                    OnAutoExportMissingMetricsBehaviorChanged(true);
                }
            }
        }

        public event EventHandler AutoExportMissingMetricsBehaviorChanged;
        /// <summary>
        /// The persisted argument is false when only the always-ignore flag changed. That flag is
        /// not serialized, so no persisted-state notice is raised for it.
        /// </summary>
        private void OnAutoExportMissingMetricsBehaviorChanged(bool persisted)
        {
            AutoExportMissingMetricsBehaviorChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(AutoExportMissingMetricsBehavior));
            if (persisted)
                Configurations.FirePersistedStateChanged();
        }

        public bool AutoExportAlwaysIgnoreMissingMetrics
        {
            get => m_autoExportAlwaysIgnoreMissingMetrics;
            set
            {
                if(value != m_autoExportAlwaysIgnoreMissingMetrics)
                {
                    m_autoExportAlwaysIgnoreMissingMetrics = value;
                    OnAutoExportAlwaysIgnoreMissingMetricsChanged();
                }
            }
        }

        /// <summary>
        /// Flipping the flag changes what AutoExportMissingMetricsBehavior returns, so that
        /// property is announced too, without a persisted-state notice.
        /// </summary>
        private void OnAutoExportAlwaysIgnoreMissingMetricsChanged()
        {
            OnPropertyChanged(nameof(AutoExportAlwaysIgnoreMissingMetrics));
            OnAutoExportMissingMetricsBehaviorChanged(false);
        }

        public bool AutoExportOnOutingNumberChange
        {
            get => m_autoExportOnOutingNumberChange;
            set
            {
                if(value != m_autoExportOnOutingNumberChange)
                {
                    m_autoExportOnOutingNumberChange = value;
                    OnAutoExportOnOutingNumberChangeChanged();
                }
            }
        }
        public event EventHandler AutoExportOnOutingNumberChangeChanged;
        /// <summary>
        /// Validation follows because this flag is one of the three auto-export triggers checked in
        /// Validate.
        /// </summary>
        private void OnAutoExportOnOutingNumberChangeChanged()
        {
            AutoExportOnOutingNumberChangeChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(AutoExportOnOutingNumberChange));
            Configurations.FirePersistedStateChanged();
            Configurations.Validate();
        }

        public bool AutoExportOnLapMarker
        {
            get => m_autoExportOnLapMarker;
            set
            {
                if (value != m_autoExportOnLapMarker)
                {
                    m_autoExportOnLapMarker = value;
                    OnAutoExportOnLapMarkerChanged();
                }
            }
        }
        public event EventHandler AutoExportOnLapMarkerChanged;
        /// <summary>
        /// Validation follows for the same trigger check as the outing-number flag.
        /// </summary>
        private void OnAutoExportOnLapMarkerChanged()
        {
            AutoExportOnLapMarkerChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(AutoExportOnLapMarker));
            Configurations.FirePersistedStateChanged();
            Configurations.Validate();
        }

        public ManualExportFilePathMode ManualExportFilePathMode
        {
            get => m_manualExportFilePathMode;
            set
            {
                if (value != m_manualExportFilePathMode)
                {
                    m_manualExportFilePathMode = value;
                    OnManualFilePathModeChanged();
                }
            }
        }

        public event EventHandler ManualFilePathModeChanged;
        /// <summary>
        /// Validation follows because the Automatic mode brings the output path check into play
        /// even when auto export is off.
        /// </summary>
        private void OnManualFilePathModeChanged()
        {
            ManualFilePathModeChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(ManualExportFilePathMode));
            Configurations.FirePersistedStateChanged();
            Configurations.Validate();
        }

        /// <summary>
        /// Same effective-value rule as AutoExportMissingMetricsBehavior: the always-ignore flag
        /// forces Ignore, and a real assignment clears it.
        /// </summary>
        public MissingMetricsBehavior ManualExportMissingMetricsBehavior
        {
            get => m_manualExportAlwaysIgnoreMissingMetrics
                ? MissingMetricsBehavior.Ignore
                : m_manualExportMissingMetricsBehavior;
            set
            {
                if(value != ManualExportMissingMetricsBehavior)
                {
                    m_manualExportMissingMetricsBehavior = value;
                    m_manualExportAlwaysIgnoreMissingMetrics = false;
                    OnManualExportMissingMetricsBehaviorChanged(true);
                }
            }
        }

        public event EventHandler ManualExportMissingMetricsBehaviorChanged;
        /// <summary>
        /// The persisted argument is false when only the unserialized always-ignore flag changed.
        /// </summary>
        private void OnManualExportMissingMetricsBehaviorChanged(bool persisted)
        {
            ManualExportMissingMetricsBehaviorChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(ManualExportMissingMetricsBehavior));
            if (persisted)
                Configurations.FirePersistedStateChanged();
        }

        public bool ManualExportAlwaysIgnoreMissingMetrics
        {
            get => m_manualExportAlwaysIgnoreMissingMetrics;
            set
            {
                if(value != m_manualExportAlwaysIgnoreMissingMetrics)
                {
                    m_manualExportAlwaysIgnoreMissingMetrics = value;
                    OnManualExportAlwaysIgnoreMissingMetricsChanged();
                }
            }
        }

        /// <summary>
        /// The flag changes the effective manual behavior, so that property is announced as well,
        /// without persisting.
        /// </summary>
        private void OnManualExportAlwaysIgnoreMissingMetricsChanged()
        {
            OnPropertyChanged(nameof(ManualExportAlwaysIgnoreMissingMetrics));
            OnManualExportMissingMetricsBehaviorChanged(false);
        }

        #endregion

        #region Public Non-Persisted Properties

        /// <summary>
        /// Kept only in memory; Serialize does not write it.
        /// </summary>
        internal string LastUsedManualExportPath { get; set; }

        #region PersistableElement overrides

        protected override string ClipboardFormat => s_clipboardFormat;

        #endregion

        #endregion

        #region Public Static Properties

        /// <summary>
        /// Queries the WPF clipboard for data in this class's format, so it needs no instance.
        /// </summary>
        public static bool CanPasteFromClipboard => System.Windows.Clipboard.ContainsData(s_clipboardFormat);

        #endregion

        #region Public Non-Static Methods
        #region PersistableElement overrides

        /// <summary>
        /// Order is: version, name, comment, format, the three include flags, the metric count
        /// followed by each metric, the stored auto-export flag (not the override), the path
        /// override, the stored auto missing-metrics behavior (not the effective one), the two
        /// trigger flags, the event count followed by each event, the manual path mode, the manual
        /// behavior, and finally the layout mode.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.Write(s_currentVersion);
            writer.Write(Name);
            writer.Write(m_comment);
            writer.WriteEnum(m_fileFormat);
            writer.Write(m_includeOutingProperties);
            writer.Write(m_includeOutLaps);
            writer.Write(m_includeInLaps);
            writer.Write(Metrics.Count);
            foreach (var m in Metrics)
                writer.Write(m);
            writer.Write(m_autoExportEnabled);
            writer.Write(m_outputFilePathOverride);
            writer.WriteEnum(m_autoExportMissingMetricsBehavior);
            writer.Write(m_autoExportOnOutingNumberChange);
            writer.Write(m_autoExportOnLapMarker);
            writer.Write(AutoExportEvents.Count);
            foreach (var e in AutoExportEvents)
                writer.Write(e);
            writer.WriteEnum(m_manualExportFilePathMode);
            writer.WriteEnum(m_manualExportMissingMetricsBehavior);
            writer.WriteEnum(m_layoutMode);
        }

        public override void Deserialize(BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Older versions are read with the fields they lack left at their defaults; a newer
            // version is refused with an IOException before anything is read.
            var version = reader.ReadInt32();
            if (version > s_currentVersion)
                throw new IOException(PersistenceVersionTooNew);

            // Name goes through the property, so rename handling runs. The remaining fields are
            // assigned directly and raise no per-field events.
            Name = reader.ReadString();
            m_comment = reader.ReadString();
            m_fileFormat = reader.ReadEnum<FileFormat>();
            m_includeOutingProperties = reader.ReadBoolean();
            m_includeOutLaps = reader.ReadBoolean();
            m_includeInLaps = reader.ReadBoolean();
            // The count comes first, then that many names. Add appends to what is already in the
            // list, so reading into a fresh instance gives exactly the stored list. Each add runs
            // Metrics_CollectionChanged, and the validation it requests is skipped while the owner
            // is deserializing.
            for (int i = reader.ReadInt32(), j = 0; j < i; j++)
                Metrics.Add(reader.ReadQuantifiedName());
            m_autoExportEnabled = reader.ReadBoolean();
            m_outputFilePathOverride = reader.ReadString();
            m_autoExportMissingMetricsBehavior = reader.ReadEnum<MissingMetricsBehavior>();
            m_autoExportOnOutingNumberChange = reader.ReadBoolean();
            m_autoExportOnLapMarker = reader.ReadBoolean();
            for (int i = reader.ReadInt32(), j = 0; j < i; j++)
                AutoExportEvents.Add(reader.ReadQuantifiedName());
            m_manualExportFilePathMode = reader.ReadEnum<ManualExportFilePathMode>();
            m_manualExportMissingMetricsBehavior = reader.ReadEnum<MissingMetricsBehavior>();
            // LayoutMode was added in version 2, so version 1 data leaves m_layoutMode at its
            // default value.
            if(version > 1)
                m_layoutMode = reader.ReadEnum<LayoutMode>();
        }

        /// <summary>
        /// Same construction as CreateNew: the parent must be a Configurations.
        /// </summary>
        protected override Definition Create(DordaVio.Toolbox.Controls.Definitions.Definitions parent) => new Configuration((Configurations)parent);

        /// <summary>
        /// Each check either sets or clears its own error, so calling this again after any edit
        /// leaves exactly the errors that match the current state.
        /// </summary>
        internal void Validate()
        {
            // Name
            if (string.IsNullOrWhiteSpace(Name))
                SetPropertyError(nameof(Name), DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NoNameSet);
            else
            {
                // The count includes this item, so a value above 1 means another item shares the
                // name. Example: names A, A, B give both A items DuplicateName. The comparison is
                // an ordinal string ==, so A and a are not duplicates.
                var duplicateNameCount = Configurations.Items.Count(a => a.Name == Name);
                if (duplicateNameCount > 1)
                    SetPropertyError(nameof(Name), DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.DuplicateName);
                else
                    ClearPropertyError(nameof(Name));
            }

            // Metrics
            if (!Metrics.Any())
                SetPropertyError(nameof(Metrics), DefinitionsResources.NoMetricsSelected);
            else
                ClearPropertyError(nameof(Metrics));
            
            // OutputFilePathOverride
            if (AutoExportEnabled || ManualExportFilePathMode == ManualExportFilePathMode.Automatic)
            {
                // The path needs either a non-blank override that passes IsValidFileName, or both
                // shared paths non-blank. Example: blank override with RootPath set but
                // RelativePath blank gives NoFileNameSet.
                var overrideSet = !string.IsNullOrWhiteSpace(OutputFilePathOverride);
                if ((!overrideSet) && (string.IsNullOrWhiteSpace(Configurations.RootPath) || string.IsNullOrWhiteSpace(Configurations.RelativePath)))
                    SetPropertyError(nameof(OutputFilePathOverride), DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NoFileNameSet);
                else if (overrideSet && !OutputFilePathOverride.IsValidFileName())
                    SetPropertyError(nameof(OutputFilePathOverride), DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.InvalidFileName);
                else
                    ClearPropertyError(nameof(OutputFilePathOverride));
            }
            else
                ClearPropertyError(nameof(OutputFilePathOverride));

            if (AutoExportEnabled)
            {
                // At least one trigger is needed. The error is set on all three trigger properties
                // so that each of their fields shows it, and all three are cleared together.
                if (!AutoExportOnOutingNumberChange && !AutoExportOnLapMarker && !AutoExportEvents.Any())
                {
                    SetPropertyError(nameof(AutoExportOnOutingNumberChange), DefinitionsResources.NoTriggersSelected);
                    SetPropertyError(nameof(AutoExportOnLapMarker), DefinitionsResources.NoTriggersSelected);
                    SetPropertyError(nameof(AutoExportEvents), DefinitionsResources.NoTriggersSelected);
                }
                else
                {
                    ClearPropertyError(nameof(AutoExportOnOutingNumberChange));
                    ClearPropertyError(nameof(AutoExportOnLapMarker));
                    ClearPropertyError(nameof(AutoExportEvents));
                }
            }
            else
            {
                ClearPropertyError(nameof(AutoExportOnOutingNumberChange));
                ClearPropertyError(nameof(AutoExportOnLapMarker));
                ClearPropertyError(nameof(AutoExportEvents));
            }
        }

        #endregion
        #endregion

        #region Non-Public Non-Static Methods

        #region Event handlers

        /// <summary>
        /// Both collection handlers persist and then revalidate every item, because an empty metric
        /// list and an empty trigger set are validation errors.
        /// </summary>
        private void Metrics_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Configurations.FirePersistedStateChanged();
            Configurations.Validate();
        }

        private void AutoExportEvents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Configurations.FirePersistedStateChanged();
            Configurations.Validate();
        }

        #endregion

        #endregion
    }
}
