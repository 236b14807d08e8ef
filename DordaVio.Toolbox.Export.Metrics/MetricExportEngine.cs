/*
 * Keeps a set of metric export configurations, saves them as a versioned byte block, and offers
 * commands to edit, import and export them and to start an export by hand on a data selection.
 * Automatic exports start when a monitored data selection raises a registered trigger event,
 * changes lap markers or changes outing number, but only while its outing is a connected real-time
 * outing or its task auto-updates. Each export moves through four stages: m_pendingExports, then
 * Prepare into m_waitingForData, then OnDataLoaded into m_queuedExports under a lock, then Export
 * on a lazily started worker thread. m_triggerEvents maps each event name to the configurations
 * that use it, and every data selection monitor hooks each name in it. CleanUp must run before the
 * ADM changes and on dispose; it stops the worker and disposes every exporter still waiting or
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Definitions.Views;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Export.Metrics.Definitions;
using DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels;
using DordaVio.Toolbox.Export.Metrics.Definitions.Views;
using DordaVio.Toolbox.Export.Metrics.Exporters;
using DordaVio.Toolbox.Export.Metrics.Monitoring;
using DordaVio.Toolbox.Metrics.Export;

namespace DordaVio.Toolbox.Export.Metrics
{
    /// <summary>
    /// Each engine registers under its ADM in Instances, and Dictionary.Add throws if another
    /// engine is already registered for the same ADM.
    /// </summary>
    [Serializable]
    [ExportEngine("Metrics")]
    public class MetricExportEngine : ExportEngine, IExporterCallback, IToolRequiringParentWindowHandle, ISerializable
    {
        #region Instance Creation

        /// <summary>
        /// Field initializers run first, so m_configurations already exists, empty and with a null
        /// ADM. InitCommands reads it to build the command state.
        /// </summary>
        public MetricExportEngine()
        {
            m_configurations.Items.CollectionChanged += m_configurations_Items_CollectionChanged;
            InitCommands();
        }

        /// <summary>
        /// Accepts any saved version up to s_currentVersion and rejects newer ones. The
        /// configurations come from a byte array that GetObjectData wrote under
        /// s_definitionsStreamName.
        /// </summary>
        public MetricExportEngine(SerializationInfo info, StreamingContext context)
        {
            int version = info.GetInt32(s_versionStreamName);
            if (version > s_currentVersion)
                throw new SerializationException("This was saved by a more recent version of MetricExportEngine and cannot be understood");

            using (MemoryStream stream = new MemoryStream((byte[])info.GetValue(s_definitionsStreamName, typeof(byte[]))))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Reading starts at the beginning of the saved bytes.
                    stream.Position = 0;
                    m_configurations.Deserialize(reader);
                }
            }

            // m_admMonitor is still null here, so HookupTriggerEvents only fills m_triggerEvents.
            // Monitors get these names later, when OnADMChanged calls HookupDataSelections.
            m_configurations.Items.CollectionChanged += m_configurations_Items_CollectionChanged;
            HookupTriggerEvents(m_configurations.Items);
            InitCommands();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Allows interactions with UI
        /// </summary>
        public IntPtr ParentWindowHandle { get; set; }

        #endregion

        #region Members

        /// <summary>
        /// New statuses are inserted at index 0, so the newest export is listed first. Entries stay
        /// until ClearCompleted removes the finished ones.
        /// </summary>
        public ObservableCollection<ExportStatus> Statuses { get; } = new ObservableCollection<ExportStatus>();

        #endregion

        #region Serialization Code

        /// <summary>
        /// CleanUp stops the export thread and disposes outstanding exporters before the base class
        /// is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CleanUp();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes the version first and then the serialized configurations as one byte array, in
        /// the layout the deserialization constructor reads back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(s_versionStreamName, s_currentVersion);

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    m_configurations.Serialize(writer);
                    // Flushing pushes any buffered bytes into the MemoryStream before ToArray
                    // copies them.
                    writer.Flush();
                    info.AddValue(s_definitionsStreamName, stream.ToArray());
                }
            }
        }

        #endregion

        #region ADM Methods

        /// <summary>
        /// Iterates over a snapshot because removing from an ObservableCollection while enumerating
        /// it throws. Only statuses that are Loading or Active are kept; every other result is
        /// removed.
        /// </summary>
        internal void ClearCompleted()
        {
            foreach (ExportStatus status in Statuses.ToList())
            {
                if (status.Result != ExportResult.Loading && status.Result != ExportResult.Active)
                    Statuses.Remove(status);
            }
        }

        /// <summary>
        /// Runs before ADM is replaced, so CleanUp still removes the old ADM key from Instances.
        /// </summary>
        protected override void OnADMChanging()
        {
            CleanUp();
        }

        /// <summary>
        /// When the new ADM is non-null, the engine registers itself and creates a fresh monitor.
        /// HookupDataSelections then hooks every existing selection to the event names already in
        /// m_triggerEvents. The configurations get the new ADM even when it is null.
        /// </summary>
        protected override void OnADMChanged()
        {
            base.OnADMChanged();

            if (ADM != null)
            {
                Instances.Add(ADM, this);

                m_admMonitor = new AdmMonitor(ADM);
                m_admMonitor.DataSelections.CollectionChanged += m_admMonitor_DataSelections_CollectionChanged;
                HookupDataSelections(m_admMonitor.DataSelections);
            }

            m_configurations.ADM = ADM;
        }

        /// <summary>
        /// Order matters. Trigger events are unhooked while m_admMonitor still exists, so each
        /// monitor gets UnhookEvent for every name. UnhookDataSelections then drops that
        /// selection's exports and data sources, and only after that is the monitor disposed.
        /// Without a monitor, only exports are cleaned up and the instance entry is removed.
        /// </summary>
        private void CleanUp()
        {
            if (m_admMonitor != null)
            {
                UnhookTriggerEvents(m_configurations.Items);

                m_admMonitor.DataSelections.CollectionChanged -= m_admMonitor_DataSelections_CollectionChanged;
                UnhookDataSelections(m_admMonitor.DataSelections);

                m_admMonitor.Dispose();
                m_admMonitor = null;

                // Registers the event names again without a monitor, so the next monitor's
                // selections are hooked to them in HookupDataSelections.
                HookupTriggerEvents(m_configurations.Items);
            }

            CleanUpExports();

            if (ADM != null)
                Instances.Remove(ADM);
        }

        /// <summary>
        /// Setting m_dieEvent makes the worker leave its loops at the next check, and Join waits
        /// for any Export in progress to finish. After the join the field is nulled, and the event
        /// is reset so a thread that OnDataLoaded starts later does not exit at once.
        /// </summary>
        private void CleanUpExports()
        {
            if (m_exportThread != null)
            {
                m_dieEvent.Set();
                m_exportThread.Join();
                m_exportThread = null;
                m_dieEvent.Reset();
            }

            foreach (Exporter exporter in m_waitingForData)
                exporter.Dispose();

            m_waitingForData.Clear();

            foreach (Exporter exporter in m_queuedExports)
                exporter.Dispose();

            m_queuedExports.Clear();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Builds three groups: Edit, export/import of configurations, and a data-selection group
        /// whose entries UpdateManualTriggerCommands rebuilds. m_exportCommand must exist before
        /// UpdateCanExportConfigurations reads it.
        /// </summary>
        private void InitCommands()
        {
            CommandGroup editCommandGroup = new CommandGroup();
            // The icon is loaded from the assembly's manifest resource named "Metrics.ico" in the
            // namespace of this type.
            editCommandGroup.AddCommand(new Command("&Edit...", OpenEditor) { Icon = new System.Drawing.Icon(GetType(), "Metrics.ico") }.Proxy);
            AddCommandGroup(editCommandGroup.Proxy);

            CommandGroup importExportCommandGroup = new CommandGroup();
            m_exportCommand = new Command("E&xport Configurations...", ExportConfigurations);
            importExportCommandGroup.AddCommand(m_exportCommand.Proxy);
            importExportCommandGroup.AddCommand(new Command("&Import Configurations...", ImportConfigurations).Proxy);
            AddCommandGroup(importExportCommandGroup.Proxy);

            UpdateCanExportConfigurations();

            m_manualTriggerCommands = new CommandGroup();
            AddDataSelectionCommandGroup(m_manualTriggerCommands.Proxy);

            UpdateManualTriggerCommands();
        }

        /// <summary>
        /// The editor works on a clone, so nothing reaches the engine until the editor calls
        /// OnApply. When a host window handle is known, the window is owned by it so the dialog
        /// stays modal to that window.
        /// </summary>
        private bool OpenEditor()
        {
            using (EditorWindow window = new EditorWindow())
            {
                window.DataContext = new EditorViewModel(window, CloneDefinitions(m_configurations), OnApply);

                if (ParentWindowHandle != IntPtr.Zero)
                {
                    WindowInteropHelper helper = new WindowInteropHelper(window);
                    helper.Owner = ParentWindowHandle;
                }

                window.ShowDialog();
            }
            return true;
        }

        /// <summary>
        /// The view model receives the live configurations rather than a clone.
        /// </summary>
        private bool ExportConfigurations()
        {
            DordaVio.Toolbox.Controls.Definitions.Views.ExportWizard wizard = new DordaVio.Toolbox.Controls.Definitions.Views.ExportWizard(Definitions.DefinitionsResources.ConfigurationName, Definitions.DefinitionsResources.ConfigurationsName)
            {
                DataContext = new ExportConfigurationsViewModel(m_configurations)
            };

            if (ParentWindowHandle != IntPtr.Zero)
            {
                WindowInteropHelper helper = new WindowInteropHelper(wizard);
                helper.Owner = ParentWindowHandle;
            }

            wizard.ShowDialog();
            return true;
        }

        /// <summary>
        /// The export command is refreshed whatever the dialog result, since the import may have
        /// changed the item count. The persisted-state notification is raised only when ShowDialog
        /// returns true.
        /// </summary>
        private bool ImportConfigurations()
        {
            DordaVio.Toolbox.Controls.Definitions.Views.ImportWizard wizard = new DordaVio.Toolbox.Controls.Definitions.Views.ImportWizard(Definitions.DefinitionsResources.ConfigurationName, Definitions.DefinitionsResources.ConfigurationsName)
            {
                DataContext = new ImportConfigurationsViewModel(m_configurations)
            };

            if (ParentWindowHandle != IntPtr.Zero)
            {
                WindowInteropHelper helper = new WindowInteropHelper(wizard);
                helper.Owner = ParentWindowHandle;
            }

            bool? result = wizard.ShowDialog();

            UpdateCanExportConfigurations();
            if (result != null && result.Value)
                OnPropertyChanged(s_persistedStateChangedEventArgs);

            return true;
        }

        /// <summary>
        /// Exports are stopped first because exporters refer to the configuration objects about to
        /// be replaced. The old items' events are unhooked, which also makes monitors unhook names
        /// that no longer have a configuration. The incoming definitions are cloned so the engine
        /// does not share objects with the editor after Apply.
        /// </summary>
        private void OnApply(Configurations definitions)
        {
            CleanUpExports();

            UnhookTriggerEvents(m_configurations.Items);
            m_configurations.Items.CollectionChanged -= m_configurations_Items_CollectionChanged;

            m_configurations = CloneDefinitions(definitions);

            m_configurations.Items.CollectionChanged += m_configurations_Items_CollectionChanged;
            HookupTriggerEvents(m_configurations.Items);

            UpdateCanExportConfigurations();
            UpdateManualTriggerCommands();
            OnPropertyChanged(s_persistedStateChangedEventArgs);
        }

        #endregion

        #region Trigger Events

        /// <summary>
        /// The first configuration that lists an event name creates its entry and makes each
        /// current monitor hook that name once. Later configurations only add themselves. Example:
        /// A and B both list X. A creates [A] and hooks the monitors, and B leaves [A, B] with no
        /// further hooks. A name listed twice in one configuration adds that configuration twice.
        /// </summary>
        private void HookupTriggerEvents(IEnumerable<Configuration> configurations)
        {
            foreach (Configuration configuration in configurations)
            {
                foreach (QuantifiedName eventName in configuration.AutoExportEvents)
                {
                    List<Configuration> configs;
                    if (!m_triggerEvents.TryGetValue(eventName.Name, out configs))
                    {
                        configs = new List<Configuration>();
                        m_triggerEvents.Add(eventName.Name, configs);

                        if (m_admMonitor != null)
                        {
                            foreach (DataSelectionMonitor monitor in m_admMonitor.DataSelections)
                                monitor.HookupEvent(eventName.Name); 
                        }
                    }

                    configs.Add(configuration);
                }
            }
        }

        /// <summary>
        /// Mirrors HookupTriggerEvents. Monitors unhook a name only when its last configuration is
        /// removed. Continuing the example: removing A leaves [B] and unhooks nothing. Removing B
        /// empties the list, deletes the key and unhooks X on every monitor.
        /// </summary>
        private void UnhookTriggerEvents(IEnumerable<Configuration> configurations)
        {
            foreach (Configuration configuration in configurations)
            {
                foreach (QuantifiedName eventName in configuration.AutoExportEvents)
                {
                    List<Configuration> configs;
                    if (m_triggerEvents.TryGetValue(eventName.Name, out configs))
                    {
                        if (configs.Remove(configuration) && !configs.Any())
                        {
                            m_triggerEvents.Remove(eventName.Name);

                            if (m_admMonitor != null)
                            {
                                foreach (DataSelectionMonitor monitor in m_admMonitor.DataSelections)
                                    monitor.UnhookEvent(eventName.Name);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Serialize an deserialize a Definitions to make a clone
        /// </summary>
        private static Configurations CloneDefinitions(Configurations definitions)
        {
            // The clone keeps the source's ADM and gets its contents by a Serialize/Deserialize
            // round trip through one memory stream.
            Configurations clone = new Configurations(definitions.ADM);

            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true so disposing the writer does not close the stream that the
                // reader shares.
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Default, true))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        definitions.Serialize(writer);
                        // Rewinds so Deserialize reads from the first byte Serialize wrote.
                        stream.Position = 0;
                        clone.Deserialize(reader);
                    }
                }
            }

            // LastUsedManualExportPath is copied separately, pairing items by index. This relies
            // on the clone holding the same number of items in the same order as the source.
            for (int i = 0; i < definitions.Items.Count; i++)
                clone.Items[i].LastUsedManualExportPath = definitions.Items[i].LastUsedManualExportPath;

            return clone;
        } 

        #endregion

        #region Export Methods

        /// <summary>
        /// Exporting configurations is only possible when at least one configuration exists.
        /// </summary>
        private void UpdateCanExportConfigurations()
        {
            m_exportCommand.Enabled = m_configurations.Items.Any();
        }

        /// <summary>
        /// Added items are hooked before removed ones are unhooked, and a Replace does both. The
        /// manual commands are rebuilt on every change so their names and order follow the
        /// collection.
        /// </summary>
        private void m_configurations_Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                HookupTriggerEvents(e.NewItems.Cast<Configuration>());
            if (e.OldItems != null)
                UnhookTriggerEvents(e.OldItems.Cast<Configuration>());

            UpdateManualTriggerCommands();
        }

        /// <summary>
        /// Clears the group and then adds one command per configuration, sorted by name. Each
        /// lambda captures its own loop variable, so each command exports its own configuration. An
        /// empty set gets a single disabled placeholder instead.
        /// </summary>
        private void UpdateManualTriggerCommands()
        {
            while (m_manualTriggerCommands.Commands.Any())
                m_manualTriggerCommands.RemoveCommand(0);

            if (m_configurations.Any())
            {
                foreach (Configuration configuration in m_configurations.Items.OrderBy(c => c.Name))
                {
                    m_manualTriggerCommands.AddCommand(new DataSelectionCommand(configuration.Name,
                        ds => OnManualTrigger(configuration, ds)).Proxy);
                }
            }
            else
            {
                m_manualTriggerCommands.AddCommand(new DataSelectionCommand("No Configurations", ds => false)
                    { Enabled = false }.Proxy);
            }
        }

        /// <summary>
        /// Always reports the command as handled, even when no exporter exists for the format.
        /// </summary>
        private bool OnManualTrigger(Configuration configuration, DataSelection dataSelection)
        {
            QueueExport(configuration, TriggerType.Manual, dataSelection);
            return true;
        }

        /// <summary>
        /// Nothing is exported from a selection without time regions. An automatic export is
        /// skipped if one for the same configuration and selection is already pending or waiting
        /// for data, so a burst of triggers yields one export. Exports already queued for the
        /// worker or running are not checked.
        /// </summary>
        private void AutoExport(Configuration configuration, DataSelection dataSelection)
        {
            if (dataSelection.TimeRegions.Any())
            {
                if (!m_waitingForData.Concat(m_pendingExports).Any(pl => pl.Configuration == configuration &&
                    pl.Source.DataSelection == dataSelection && pl.Status.TriggerType == TriggerType.Automatic))
                    QueueExport(configuration, TriggerType.Automatic, dataSelection);
            }
        }

        /// <summary>
        /// One ConfigurationDataSource per selection and configuration pair is created on first use
        /// and shared by later exporters. It lives until CleanUpDataSelectionExports disposes it
        /// when the selection goes away.
        /// </summary>
        private void QueueExport(Configuration configuration, TriggerType triggerType, DataSelection dataSelection)
        {
            Dictionary<Configuration, ConfigurationDataSource> configSources;
            if (!m_configurationDataSources.TryGetValue(dataSelection, out configSources))
            {
                configSources = new Dictionary<Configuration, ConfigurationDataSource>();
                m_configurationDataSources.Add(dataSelection, configSources);
            }

            ConfigurationDataSource source;
            if (!configSources.TryGetValue(configuration, out source))
            {
                source = new ConfigurationDataSource(configuration, dataSelection);
                configSources.Add(configuration, source);
            }

            Exporter exporter;

            // Excel (.xlsx) and ExcelXls (.xls) both use ExcelExporter. Any other format yields no exporter.
            switch (configuration.FileFormat)
            {
                case FileFormat.ExcelXls:
                case FileFormat.Excel:
                    exporter = new ExcelExporter(configuration, source, triggerType, this);
                    break;
                case FileFormat.Matlab:
                    exporter = new MatlabExporter(configuration, source, triggerType, this);
                    break;
                case FileFormat.TabDelimitedAscii:
                    exporter = new TabDelimitedAsciiExporter(configuration, source, triggerType, this);
                    break;
				case FileFormat.Xml:
					exporter = new XmlExporter(configuration, source, triggerType, this);
					break;
				default:
                    exporter = null;
                    break;
            }

            if (exporter != null)
            {
                // The status appears in the list as soon as the export is queued, before any data
                // loads.
                Statuses.Insert(0, exporter.Status);

                m_pendingExports.Enqueue(exporter);

                // Only the enqueue that moves the count from zero to one schedules a drain.
                // Example: three triggers in one dispatcher turn reach counts 1, 2 and 3, and the
                // single background callback handles all three. The callback runs on the
                // dispatcher of the calling thread.
                if (m_pendingExports.Count == 1)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { ProcessPendingExports(); }),
                        DispatcherPriority.Background);
                }
            }
            else if (triggerType == TriggerType.Manual)
            {
                // User requested Manual export - show error
                WindowHandleMessageBox.Show(ParentWindowHandle, "Export failed.\r\n" + configuration.FileFormat.Name() +
                    " file format is not yet supported.", s_dialogTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Drains the whole queue. Exporters that Prepare accepts wait for OnDataLoaded, and the
        /// rest are disposed at once while their status entries stay in Statuses.
        /// </summary>
        private void ProcessPendingExports()
        {
            while (m_pendingExports.Any())
            {
                Exporter exporter = m_pendingExports.Dequeue();

                if (exporter.Prepare())
                    m_waitingForData.Add(exporter);
                else
                    exporter.Dispose();
            }
        }

        #endregion

        #region Export Thread

        /// <summary>
        /// WaitAny returns 0 for m_dieEvent, which ends the thread, and 1 for m_exportQueuedEvent.
        /// On 1 the inner loop takes exporters one at a time until the list is empty or the die
        /// event is set. The auto-reset event clears on wake, so an exporter added during draining
        /// sets it again and the next WaitAny returns at once. The lock covers only the removal, so
        /// OnDataLoaded can add while an export runs.
        /// </summary>
        private void ExportThreadProc()
        {
            WaitHandle[] waitHandles = new WaitHandle[] { m_dieEvent, m_exportQueuedEvent };

            while (WaitHandle.WaitAny(waitHandles) != 0)
            {
                while (!m_dieEvent.WaitOne(0))
                {
                    Exporter exporter = null;

                    lock (m_queuedExportsLock)
                    {
                        if (m_queuedExports.Any())
                        {
                            exporter = m_queuedExports.First();
                            m_queuedExports.RemoveAt(0);
                        }
                    }

                    if (exporter == null)
                        break;

                    ExportResult result = exporter.Export();

                    // Only manual exports report their result. The message box goes through
                    // m_dispatcher, the dispatcher of the thread that created the engine, because
                    // this loop runs on the worker thread.
                    if (exporter.Status.TriggerType == TriggerType.Manual)
                    {
                        string filePath = exporter.FilePath;
                        // Show message in main thread (UI thread)
                        m_dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Succeeded and Failed show a message, and Cancelled shows none.
                            // Loading or any unknown value throws, and the throw happens on the
                            // dispatcher thread.
                            switch (result)
                            {
                                case ExportResult.Succeeded:
                                    WindowHandleMessageBox.Show(ParentWindowHandle, "Successfully exported \"" + exporter.Configuration.Name +
                                        "\" to\r\n\"" + filePath + "\".", s_dialogTitle, MessageBoxButton.OK);
                                    break;
                                case ExportResult.Failed:
                                    WindowHandleMessageBox.Show(ParentWindowHandle, "Export failed.\r\n" + exporter.Status.ErrorMessage + ".",
                                        s_dialogTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                                    break;
                                case ExportResult.Loading:
                                default:
                                    throw new UnexpectedEnumValueException(nameof(result), (int)result, typeof(ExportResult));
                                case ExportResult.Cancelled:
                                    break;
                            }
                        }));
                    }

                    exporter.Dispose();
                }
            }
        }

        #endregion

        #region MetricExportEngine.IExporterCallback

        /// <summary>
        /// Picks the automatic or manual behavior from the trigger type. The export counts as empty
        /// when every metric of the configuration is unavailable. Example: with four metrics, four
        /// missing names make Ignore return false, and three make it return true.
        /// </summary>
        bool IExporterCallback.ContinueWithMissingMetrics(Configuration configuration, IEnumerable<QuantifiedName> unavailableNames, TriggerType triggerType)
        {
            bool shouldExport;
            MissingMetricsBehavior missingMetricsBehavior = triggerType == TriggerType.Automatic ? configuration.AutoExportMissingMetricsBehavior :
                configuration.ManualExportMissingMetricsBehavior;
            bool exportWillBeEmpty = unavailableNames.Count() == configuration.Metrics.Count;

            switch (missingMetricsBehavior)
            {
                case MissingMetricsBehavior.Cancel:
                    shouldExport = false;
                    break;
                case MissingMetricsBehavior.Ignore:
                    shouldExport = !exportWillBeEmpty;
                    break;
                case MissingMetricsBehavior.Prompt:
                    MissingMetricsDialog dialog = new MissingMetricsDialog()
                    {
                        Title = s_dialogTitle,
                        DataContext = new MissingMetricsViewModel(configuration.Name, unavailableNames.Select(n => n.Name),
                            exportWillBeEmpty, triggerType == TriggerType.Automatic)
                    };
                    // The dialog is owned by the host window when its handle is known, and
                    // otherwise by the process's main window.
                    WindowInteropHelper helper = new WindowInteropHelper(dialog);
                    helper.Owner = ParentWindowHandle != IntPtr.Zero ? ParentWindowHandle : Process.GetCurrentProcess().MainWindowHandle;

                    // Closing the dialog without a true result cancels this export.
                    if (dialog.ShowDialog() == true)
                    {
                        switch (dialog.Result)
                        {
                            case MissingMetricsUserChoice.Cancel:
                                shouldExport = false;
                                break;
                            case MissingMetricsUserChoice.IgnoreOnce:
                                shouldExport = true;
                                break;
                            // Returns true for this export and sets the always-ignore flag that
                            // belongs to the current trigger type.
                            case MissingMetricsUserChoice.IgnoreAlways:
                                shouldExport = true;
                                if (triggerType == TriggerType.Automatic)
                                    configuration.AutoExportAlwaysIgnoreMissingMetrics = true;
                                else
                                    configuration.ManualExportAlwaysIgnoreMissingMetrics = true;
                                break;
                            // Stops this export and turns automatic export off for the
                            // configuration through AutoExportEnabledOverride, whatever the
                            // trigger type.
                            case MissingMetricsUserChoice.Disable:
                                shouldExport = false;
                                configuration.AutoExportEnabledOverride = false;
                                break;
                            default:
                                throw new UnexpectedEnumValueException("dialog.Result", (int)dialog.Result, typeof(MissingMetricsUserChoice));
                        }
                    }
                    else
                        shouldExport = false;
                    break;
                default:
                    throw new UnexpectedEnumValueException(nameof(missingMetricsBehavior), (int)missingMetricsBehavior, typeof(MissingMetricsBehavior));
            }

            return shouldExport;
        }

        /// <summary>
        /// Removes the exporter from m_waitingForData either way. On success it is queued under the
        /// lock, the worker is signalled, and the worker thread is created on the first success and
        /// kept until CleanUpExports joins it. On failure it is disposed.
        /// </summary>
        void IExporterCallback.OnDataLoaded(Exporter exporter, bool success)
        {
            m_waitingForData.Remove(exporter);

            if (success)
            {
                lock (m_queuedExportsLock)
                    m_queuedExports.Add(exporter);

                m_exportQueuedEvent.Set();

                if (m_exportThread == null)
                {
                    m_exportThread = new Thread(ExportThreadProc) { Name = "MetricExportEngine" };
                    m_exportThread.Start();
                }
            }
            else
                exporter.Dispose();
        } 

        #endregion

        #region ADM Monitor DataSelection events

        /// <summary>
        /// Monitors being removed are unhooked before added ones are hooked, so a Replace leaves
        /// only the new monitor attached.
        /// </summary>
        private void m_admMonitor_DataSelections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                UnhookDataSelections(e.OldItems.Cast<DataSelectionMonitor>());
            if (e.NewItems != null)
                HookupDataSelections(e.NewItems.Cast<DataSelectionMonitor>());
        }

        /// <summary>
        /// Each new monitor also hooks every event name already registered, so it raises the same
        /// triggers as the monitors that existed before it.
        /// </summary>
        private void HookupDataSelections(IEnumerable<DataSelectionMonitor> dataSelections)
        {
            foreach (DataSelectionMonitor ds in dataSelections)
            {
                ds.EventsChanged += dataSelectionMonitor_EventsChanged;
                ds.LapMarkersChanged += dataSelectionMonitor_LapMarkersChanged;
                ds.OutingChanged += dataSelectionMonitor_OutingChanged;
                ds.OutingNumberChanged += dataSelectionMonitor_OutingNumberChanged;
                ds.Terminating += dataSelectionMonitor_Terminating;

                foreach (String eventName in m_triggerEvents.Keys)
                    ds.HookupEvent(eventName);
            }
        }

        /// <summary>
        /// Besides detaching the handlers, this drops that selection's exports and disposes its
        /// data sources.
        /// </summary>
        private void UnhookDataSelections(IEnumerable<DataSelectionMonitor> dataSelections)
        {
            foreach (DataSelectionMonitor ds in dataSelections)
            {
                ds.EventsChanged -= dataSelectionMonitor_EventsChanged;
                ds.LapMarkersChanged -= dataSelectionMonitor_LapMarkersChanged;
                ds.OutingChanged -= dataSelectionMonitor_OutingChanged;
                ds.OutingNumberChanged -= dataSelectionMonitor_OutingNumberChanged;
                ds.Terminating -= dataSelectionMonitor_Terminating;

                CleanUpDataSelectionExports(ds.DataSelection, true);
            }
        }

        /// <summary>
        /// Works on snapshots because both lists are changed inside the loops. The queued list is
        /// handled under the lock because the worker takes from it, and an export the worker is
        /// already running is in neither list. Data sources are disposed only when the selection
        /// itself goes away. An outing change keeps them for reuse.
        /// </summary>
        private void CleanUpDataSelectionExports(DataSelection dataSelection, bool dataSelectionIsGoingAway)
        {
            // Remove all Exporters for this DS
            foreach (Exporter exporter in m_waitingForData.Where(e => e.Source.DataSelection == dataSelection).ToList())
            {
                m_waitingForData.Remove(exporter);
                exporter.Dispose();
            }

            lock (m_queuedExportsLock)
            {
                foreach (Exporter exporter in m_queuedExports.Where(e => e.Source.DataSelection == dataSelection).ToList())
                {
                    m_queuedExports.Remove(exporter);
                    exporter.Dispose();
                }
            }

            // Cleanup ConfigurationDataSources if the DataSelection is going away
            Dictionary<Configuration, ConfigurationDataSource> configSources;
            if (dataSelectionIsGoingAway && m_configurationDataSources.TryGetValue(dataSelection, out configSources))
            {
                m_configurationDataSources.Remove(dataSelection);

                foreach (ConfigurationDataSource source in configSources.Values)
                    source.Dispose();
            }
        }

        /// <summary>
        /// A terminating monitor is handled like one removed from the collection.
        /// </summary>
        private void dataSelectionMonitor_Terminating(object sender, EventArgs e)
        {
            UnhookDataSelections(new DataSelectionMonitor[] { (DataSelectionMonitor)sender });
        }

        /// <summary>
        /// The condition parses as (connected real-time outing) or (task auto-update). Only
        /// configurations registered for this event name that have automatic export enabled are
        /// exported.
        /// </summary>
        private void dataSelectionMonitor_EventsChanged(object sender, EventsChangedEventArgs e)
        {
            DataSelectionMonitor monitor = (DataSelectionMonitor)sender;
            DataSelection dataSelection = monitor.DataSelection;
            if (dataSelection.Outing is IRealtimeOuting realtime && realtime.IsConnected || dataSelection.Task.AutoUpdate)
            {
                List<Configuration> configs;
                if (m_triggerEvents.TryGetValue(e.Name, out configs))
                {
                    foreach (Configuration configuration in configs.Where(c => c.AutoExportEnabled))
                        AutoExport(configuration, dataSelection);
                }
            }
        }

        /// <summary>
        /// Lap marker triggers do not go through m_triggerEvents. Every enabled configuration with
        /// AutoExportOnLapMarker set is considered.
        /// </summary>
        private void dataSelectionMonitor_LapMarkersChanged(object sender, EventArgs e)
        {
            DataSelectionMonitor monitor = (DataSelectionMonitor)sender;
            DataSelection dataSelection = monitor.DataSelection;
            if (dataSelection.Outing is IRealtimeOuting realtime && realtime.IsConnected || dataSelection.Task.AutoUpdate)
            {
                foreach (Configuration configuration in m_configurations.Items.Where(c => c.AutoExportEnabled && c.AutoExportOnLapMarker))
                    AutoExport(configuration, dataSelection);
            }
        }

        /// <summary>
        /// Only drops waiting and queued exports for this selection; no new export is started.
        /// </summary>
        private void dataSelectionMonitor_OutingChanged(object sender, EventArgs e)
        {
            DataSelectionMonitor monitor = (DataSelectionMonitor)sender;
            DataSelection dataSelection = monitor.DataSelection;
            // Remove all exporters which monitor the old outing/channel
            CleanUpDataSelectionExports(dataSelection, false);
        }

        /// <summary>
        /// Same gate as the other triggers, applied to configurations with
        /// AutoExportOnOutingNumberChange set.
        /// </summary>
        private void dataSelectionMonitor_OutingNumberChanged(object sender, EventArgs e)
        {
            DataSelectionMonitor monitor = (DataSelectionMonitor)sender;
            DataSelection dataSelection = monitor.DataSelection;
            if (dataSelection.Outing is IRealtimeOuting realtime && realtime.IsConnected || dataSelection.Task.AutoUpdate)
            {
                foreach (Configuration configuration in m_configurations.Items.Where(c => c.AutoExportEnabled && c.AutoExportOnOutingNumberChange))
                    AutoExport(configuration, dataSelection);
            }
        }

        #endregion

        #region Static Data

        /// <summary>
        /// Filled in OnADMChanged and cleared in CleanUp, so it holds at most one engine per ADM.
        /// </summary>
        internal static Dictionary<ADM, MetricExportEngine> Instances { get; } = new Dictionary<ADM, MetricExportEngine>();

        #endregion

        #region Private data
        /// <summary>
        /// Stays null until the first successful data load, and is set back to null after
        /// CleanUpExports joins the thread.
        /// </summary>
        private Thread m_exportThread;
        /// <summary>
        /// A manual-reset event stays set until CleanUpExports resets it, so both the WaitAny and
        /// the WaitOne(0) checks in the worker see it.
        /// </summary>
        private ManualResetEvent m_dieEvent = new ManualResetEvent(false);

        /// <summary>
        /// Each Set wakes the worker once and is then cleared automatically.
        /// </summary>
        private AutoResetEvent m_exportQueuedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Exporters whose data has loaded, in arrival order. The worker takes them from the front.
        /// </summary>
        private List<Exporter> m_queuedExports = new List<Exporter>();
        private object m_queuedExportsLock = new object();

        /// <summary>
        /// Exporters created by QueueExport that Prepare has not yet processed.
        /// </summary>
        private Queue<Exporter> m_pendingExports = new Queue<Exporter>();
        /// <summary>
        /// Prepared exporters waiting for OnDataLoaded. AutoExport also checks this list for
        /// duplicates.
        /// </summary>
        private List<Exporter> m_waitingForData = new List<Exporter>();
        /// <summary>
        /// Keyed by selection and then by configuration. The entries are reused across exports and
        /// disposed when the selection goes away.
        /// </summary>
        private Dictionary<DataSelection, Dictionary<Configuration, ConfigurationDataSource>> m_configurationDataSources =
            new Dictionary<DataSelection, Dictionary<Configuration, ConfigurationDataSource>>();

        /// <summary>
        /// Event name to the configurations that auto-export on it. A name is a key only while at
        /// least one configuration lists it.
        /// </summary>
        private Dictionary<String, List<Configuration>> m_triggerEvents = new Dictionary<string, List<Configuration>>();

        /// <summary>
        /// Starts with a null ADM, and OnADMChanged assigns the ADM later.
        /// </summary>
        private Configurations m_configurations = new Configurations(null);

        private Command m_exportCommand;
        private CommandGroup m_manualTriggerCommands;

        private AdmMonitor m_admMonitor;

        /// <summary>
        /// Captured on the thread that creates the engine and used to show export results from the
        /// worker.
        /// </summary>
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Raised whenever the saved configurations change, so the host can persist them again.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_persistedStateChangedEventArgs =
            new PropertyChangedEventArgs("persisted state");
        #endregion

        #region Constants
        /// <summary>
        /// Written on save; loading rejects any stored version above this value.
        /// </summary>
        const int s_currentVersion = 1;

        const string s_versionStreamName = "Version";

        const String s_definitionsStreamName = "MetricsStream";

        const String s_dialogTitle = "Metrics Export";
        #endregion
    }
}
