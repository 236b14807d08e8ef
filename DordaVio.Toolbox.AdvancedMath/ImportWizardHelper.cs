/*
 * Reads a file of exported math definitions, sorts its channel, event set and metric descriptions
 * into those that can be imported directly and those whose names already exist, and passes the
 * result to the shared AdvancedMathManager. BrowseFile sets FilePath, which validates the path,
 * and then GetMathDescriptions reads the file, splitting each kind into a plain description list
 * and an observable conflict collection. For each conflict, a user can choose an action and a new
 * name. GetSummary copies those choices into the description lists and builds a text report.
 * DoResult turns the description lists into MathDescription lists for the manager, so the summary
 * step must run before DoResult for conflicting items to be included.
 */
using DordaVio.DataAnalysis;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Holds the state of one import: the chosen path, the items read from it, and the per-kind
    /// conflict flags. Changes are raised through PropertyChanged, and path errors are reported
    /// through the inherited error methods.
    /// </summary>
    public class ImportWizardHelper : BaseNotifyDataErrorInfo, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public ImportWizardHelper()
        {
            // These go through the property setters, so each assignment raises PropertyChanged,
            // replacing the instances the field initializers created.
            ChannelDataConflicts = new ObservableCollection<ImportHelper>();
            EventDataConflicts = new ObservableCollection<ImportHelper>();
            MetricDataConflicts = new ObservableCollection<ImportHelper>();
        }

        /// <summary>
        /// Holds channel helpers whose name already exists in the manager. A helper's Action and
        /// NewName are later read back by UpdateDescriptionsWithConflicts. GetMathDescriptions
        /// clears this collection and refills it in place, so holders of the instance see the
        /// changes.
        /// </summary>
        private ObservableCollection<ImportHelper> m_channelDataConflict = new ObservableCollection<ImportHelper>();
        public ObservableCollection<ImportHelper> ChannelDataConflicts
        {
            get
            {
                return m_channelDataConflict;
            }
            set
            {
                if (m_channelDataConflict != value)
                {
                    m_channelDataConflict = value;
                    OnPropertyChanged("ChannelDataConflicts");
                }
            }
        }

        /// <summary>
        /// Event set helpers whose name is already among the manager's AdvancedMathEventSets;
        /// cleared and refilled in place by GetMathDescriptions.
        /// </summary>
        private ObservableCollection<ImportHelper> m_eventDataConflict = new ObservableCollection<ImportHelper>();
        public ObservableCollection<ImportHelper> EventDataConflicts
        {
            get
            {
                return m_eventDataConflict;
            }
            set
            {
                if (m_eventDataConflict != value)
                {
                    m_eventDataConflict = value;
                    OnPropertyChanged("EventDataConflicts");
                }
            }
        }

        /// <summary>
        /// Metric helpers whose name is already among the manager's MetricNames; cleared and
        /// refilled in place by GetMathDescriptions.
        /// </summary>
        private ObservableCollection<ImportHelper> m_metricDataConflict = new ObservableCollection<ImportHelper>();
        public ObservableCollection<ImportHelper> MetricDataConflicts 
        {
            get
            {
                return m_metricDataConflict;
            }
            set
            {
                if (m_metricDataConflict != value)
                {
                    m_metricDataConflict = value;
                    OnPropertyChanged("MetricDataConflicts");
                }
            }
        }


        /// <summary>
        /// Set to false at the start of each read and to true as soon as one channel in the file
        /// clashes with an existing channel name.
        /// </summary>
        private bool m_isChannelConflict = false;
        public bool IsChannelConflict
        {
            get
            {
                return m_isChannelConflict;
            }
            set
            {
                if (m_isChannelConflict != value)
                {
                    m_isChannelConflict = value;
                    OnPropertyChanged("IsChannelConflict");
                }
            }
        }

        /// <summary>
        /// Set to false at the start of each read and to true when any event set name in the file
        /// is already taken.
        /// </summary>
        private bool m_isEventConflict = false;
        public bool IsEventConflict
        {
            get
            {
                return m_isEventConflict;
            }
            set
            {
                if (m_isEventConflict != value)
                {
                    m_isEventConflict = value;
                    OnPropertyChanged("IsEventConflict");
                }
            }
        }

        /// <summary>
        /// Set to false at the start of each read and to true when any metric name in the file is
        /// already taken.
        /// </summary>
        private bool m_isMetricConflict = false;
        public bool IsMetricConflict
        {
            get
            {
                return m_isMetricConflict;
            }
            set
            {
                if (m_isMetricConflict != value)
                {
                    m_isMetricConflict = value;
                    OnPropertyChanged("IsMetricConflict");
                }
            }
        }

        
        /// <summary>
        /// Start with the items from the file that have no name clash; GetSummary appends the
        /// conflict helpers to them, and DoResult converts them.
        /// </summary>
        private List<ImportHelper> m_channelDescriptions = new List<ImportHelper>();
        private List<ImportHelper> m_eventDescriptions = new List<ImportHelper>();
        private List<ImportHelper> m_metricDescriptions = new List<ImportHelper>();
        private bool m_isFilePathValid = false;
        /// <summary>
        /// True once the file opens and no SerializationException occurs while reading; GetSummary
        /// returns this value and uses it to choose between the report and the error text.
        /// </summary>
        private bool m_validImport = false;

        private string m_filePath;
        public string FilePath
        {
            get
            {
                return m_filePath;
            }
            set
            {
                // Validation runs before the change notification, so errors and IsFilePathValid
                // are already updated when listeners react to FilePath.
                if (m_filePath != value)
                {
                    m_filePath = value;
                    ValidateFilePath();
                    OnPropertyChanged("FilePath");
                }
            }
        }

        public bool IsFilePathValid
        {
            get
            {
                return m_isFilePathValid;
            }
            set
            {
                if (m_isFilePathValid != value)
                {
                    m_isFilePathValid = value;
                    OnPropertyChanged("IsFilePathValid");
                }
            }
        }

        /// <summary>
        /// The dialog starts at the current path and accepts only existing files. On OK, setting
        /// FilePath validates the new path and the file is read right away; on cancel, no state
        /// changes.
        /// </summary>
        internal void BrowseFile()
        {
            FileDialog fileDialog = new OpenFileDialog();
            fileDialog.CheckFileExists = true;
            fileDialog.FileName = FilePath;
            fileDialog.AddExtension = true;
            fileDialog.CheckPathExists = true;
            fileDialog.DefaultExt = "pxa";
            fileDialog.Filter = "Lorlaria Advanced Math Defintions (*.pxa)|*.pxa";
            if (fileDialog.ShowDialog().GetValueOrDefault())
            {
                FilePath = fileDialog.FileName;
                GetMathDescriptions();
            }
        }

        internal string CreateSummary()
        {
            // The bool from GetSummary is dropped here, so callers of this method see only the
            // text, which is the error line when the read failed.
            string retValue = String.Empty;
            GetSummary(out retValue);
            return retValue;
        }

        /// <summary>
        /// Returns m_validImport and puts the report in summary. Each kind's text section is added
        /// only when non-empty, so kinds with no items leave no heading.
        /// </summary>
        internal bool GetSummary(out string summary)
        { 
            // Update the channel, event, and metric descriptions
            m_channelDescriptions.AddRange(UpdateDescriptionsWithConflicts(m_channelDataConflict, m_channelDescriptions));
            // Conflict helpers with no equal entry in the description list are appended, so from
            // here on they take part in the summary and in DoResult.
            m_eventDescriptions.AddRange(UpdateDescriptionsWithConflicts(m_eventDataConflict, m_eventDescriptions));
            m_metricDescriptions.AddRange(UpdateDescriptionsWithConflicts(m_metricDataConflict, m_metricDescriptions));

            StringBuilder sb = new StringBuilder();

            // When the read failed, only the fixed error line is written, and no item lists
            // appear.
            if (m_validImport)
            {
                sb.Append("The wizard will open the file:");
                sb.AppendLine();
                sb.Append("\t");
                sb.Append(FilePath);
                sb.AppendLine();

                string channelSummary = GetSummaryFromImportAction(m_channelDescriptions, "channel");
                if (channelSummary.Length > 0)
                {
                    sb.Append(channelSummary);
                }

                string eventSummary = GetSummaryFromImportAction(m_eventDescriptions, "event");
                if (eventSummary.Length > 0)
                {
                    sb.Append(eventSummary);
                }

                string metricSummary = GetSummaryFromImportAction(m_metricDescriptions, "metric");
                if (metricSummary.Length > 0)
                {
                    sb.Append(metricSummary);
                }
            }
            else
            {
                sb.Append("Error opening the storage file");
            }

            summary = sb.ToString();
            return m_validImport;
        }

        /// <summary>
        /// For each conflict helper, the first description with an equal MathDescription receives
        /// the helper's Action and NewName. Helpers with no equal description are returned for the
        /// caller to append. After a fresh read, the two inputs come from separate branches of
        /// GetMathDescriptions.
        /// </summary>
        private List<ImportHelper> UpdateDescriptionsWithConflicts(ObservableCollection<ImportHelper> conflicts, List<ImportHelper> descriptions)
        {
            List<ImportHelper> missingDescriptions = new List<ImportHelper>();
            foreach (ImportHelper dataConflictItem in conflicts)
            {
                
                // Equality is decided by MathDescription.Equals, not by the helper instance.
                ImportHelper match = descriptions.FirstOrDefault(delegate (ImportHelper desc)
                {
                    return desc.MathDescription.Equals(dataConflictItem.MathDescription);
                });
                if (match != null)
                {
                    match.Action = dataConflictItem.Action;
                    match.NewName = dataConflictItem.NewName;
                }
                else
                {
                    missingDescriptions.Add(dataConflictItem);
                }
            }
            return missingDescriptions;
        }

        /// <summary>
        /// Converts the three description lists, applying each helper's action, and hands them to
        /// the manager in one call. The return text is fixed and does not depend on what the
        /// manager does.
        /// </summary>
        internal string DoResult()
        {
            AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();

            List<MathDescription> channels = MathDescriptionsFromImportHelper(m_channelDescriptions);
            List<MathDescription> events = MathDescriptionsFromImportHelper(m_eventDescriptions);
            List<MathDescription> metrics = MathDescriptionsFromImportHelper(m_metricDescriptions);

            manager.ImportMathDescriptions(channels, events, metrics);

            return "Successfully imported";
        }

        #region Private Methods

        private void GetMathDescriptions()
        {
            // Reset first, so that an early return on an unreadable file leaves the import marked
            // invalid.
            m_validImport = false;

            // Clear the descriptions
            m_channelDescriptions.Clear();
            m_eventDescriptions.Clear();
            m_metricDescriptions.Clear();
            // The conflict collections are emptied in place, not replaced, so no collection
            // property change is raised here, only item changes.
            m_channelDataConflict.Clear();
            m_eventDataConflict.Clear();
            m_metricDataConflict.Clear();
            IsChannelConflict = false;
            IsEventConflict = false;
            IsMetricConflict = false;

            // Attempt to deserialize the given channel and event information
            BinaryFormatter bf = new BinaryFormatter();
            // Simple assembly format writes and matches assemblies by simple name;
            // DefinitionsBinder then limits which types may be read at all.
            bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            bf.Binder = new DefinitionsBinder();
            FileStream fs = null;

            try
            {
                // Only UnauthorizedAccessException is caught here; once the stream opens, the
                // import counts as valid until a SerializationException occurs.
                fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read);

                m_validImport = true;
            }
            catch (UnauthorizedAccessException)
            {
                // File cannot be read
                return;
            }

            if (m_validImport)
            {
                try
                {
                    // Expected layout: an int version, then for channels, event sets and metrics
                    // in turn an int count followed by that many MathDescription objects. With any
                    // other version, nothing more is read and m_validImport stays true, so the
                    // summary lists the path with no items.
                    int version = (int)bf.Deserialize(fs);
                    if (version == CurrentVersion)
                    {
                        #region Channel Descriptions
                        int channelCount = (int)bf.Deserialize(fs);

                        // Fetched once here and reused by the event set and metric loops below.
                        AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();

                        // Import the channel descriptions
                        for (int idx = 0; idx < channelCount; idx++)
                        {
                            MathDescription channelDescription = (MathDescription)bf.Deserialize(fs);
                            // A clashing channel gets a suggested free name such as Name_0; a
                            // channel with no clash keeps an empty suggested name.
                            bool channelExists = DoesChannelExist(channelDescription.Name);
                            string defaultChannelName = String.Empty;
                            if (channelExists)
                            {
                                defaultChannelName = GetDefaultChannelName(channelDescription.Name);
                            }

                            // The helper carries the description, whether its name clashes, and
                            // the suggested new name; clashing helpers go to the conflict
                            // collection and the rest go to the description list.
                            ImportHelper helper = new ImportHelper(channelDescription, channelExists, defaultChannelName);
                            if (channelExists)
                            {
                                IsChannelConflict = true;
                                m_channelDataConflict.Add(helper);
                            }
                            else
                            {
                                m_channelDescriptions.Add(helper);
                            }
                        }
                        #endregion //Channel Descriptions

                        #region Event Descriptions
                        int eventSetCount = (int)bf.Deserialize(fs);
                        for (int idx = 0; idx < eventSetCount; idx++)
                        {
                            MathDescription eventSetDescription = (MathDescription)bf.Deserialize(fs);
                            // The manager's event set names are read again on each pass and
                            // compared exactly.
                            List<string> eventList = manager.AdvancedMathEventSets;

                            bool eventSetExists = DoesNameExist(eventSetDescription.Name, eventList);
                            string defaultEventSetName = String.Empty;
                            if (eventSetExists)
                            {
                                defaultEventSetName = GetDefaultName(eventSetDescription.Name, eventList);
                            }

                            ImportHelper helper = new ImportHelper(eventSetDescription, eventSetExists, defaultEventSetName);
                            if (eventSetExists)
                            {
                                IsEventConflict = true;
                                m_eventDataConflict.Add(helper);
                            }
                            else
                            {
                                m_eventDescriptions.Add(helper);
                            }
                        }
                        #endregion // Event Descriptions

                        #region Metric Descriptions
                        int metricCount = (int)bf.Deserialize(fs);
                        for (int idx = 0; idx < metricCount; idx++)
                        {
                            MathDescription metricDescription = (MathDescription)bf.Deserialize(fs);
                            // Metric names come from the manager's MetricNames list and are
                            // compared exactly, as for event sets.
                            List<string> metricList = manager.MetricNames;

                            bool metricExists = DoesNameExist(metricDescription.Name, metricList);
                            string defaultMetricName = String.Empty;
                            if (metricExists)
                            {
                                defaultMetricName = GetDefaultName(metricDescription.Name, metricList);
                            }

                            ImportHelper helper = new ImportHelper(metricDescription, metricExists, defaultMetricName);
                            if (metricExists)
                            {
                                IsMetricConflict = true;
                                m_metricDataConflict.Add(helper);
                            }
                            else
                            {
                                m_metricDescriptions.Add(helper);
                            }
                        }
                        #endregion // Metric Descriptions
                    }

                    // Reached after a full read or after skipping an unknown version; the stream
                    // is closed in both cases.
                    fs.Close();
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    // This also catches type rejections thrown by DefinitionsBinder. Items read
                    // before the failure stay in the lists, but GetSummary reports only the error
                    // line.
                    m_validImport = false;
                }
            }
        }

        /// <summary>
        /// Returns true on the first channel whose Name equals the given name using ordinal,
        /// case-sensitive string equality.
        /// </summary>
        private bool DoesChannelExist(string channelName)
        {
            bool retValue = false;
            AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
            List<QuantifiedName> channels = manager.AdvancedMathChannels;
            foreach (QuantifiedName channel in channels)
            {
                if (channelName == channel.Name)
                {
                    retValue = true;
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Tries currentName_0, currentName_1 and so on, and returns the first candidate that
        /// matches no existing channel name. For example, with Speed_0 and Speed_1 present, "Speed"
        /// yields "Speed_2".
        /// </summary>
        private string GetDefaultChannelName(string currentName)
        {
            StringBuilder sb = new StringBuilder(currentName);
            sb.Append("_{0}");

            string newName = null;

            AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();

            List<QuantifiedName> channels = manager.AdvancedMathChannels;
            for (int idx = 0; idx < int.MaxValue; idx++)    // max value should never be reached
            {
                bool available = false;
                // currentName becomes part of the format string itself, and idx fills the trailing
                // {0}.
                newName = String.Format(sb.ToString(), idx);
                foreach (QuantifiedName channel in channels)
                {
                    if (newName == channel.Name)
                    {
                        available = true;
                        break;
                    }
                }

                // The loop ends at the first idx whose candidate was found in no channel name.
                if (!available)
                {
                    break;
                }
            }

            return newName;
        }

        /// <summary>
        /// Same search as GetDefaultChannelName over a plain name list. For example, for "Set" with
        /// "Set_0" taken, it returns "Set_1".
        /// </summary>
        private string GetDefaultName(string currentName, List<string> compareNames)
        {
            StringBuilder sb = new StringBuilder(currentName);
            sb.Append("_{0}");

            string newName = null;

            for (int idx = 0; idx < int.MaxValue; idx++)    // max value should never be reached
            {
                bool available = false;
                newName = String.Format(sb.ToString(), idx);
                foreach (string compareName in compareNames)
                {
                    if (newName == compareName)
                    {
                        available = true;
                        break;
                    }
                }

                if (!available)
                {
                    break;
                }
            }

            return newName;
        }

        /// <summary>
        /// Case-sensitive exact match, true on the first hit; an empty list gives false.
        /// </summary>
        private bool DoesNameExist(string name, List<string> compareNames)
        {
            bool retValue = false;
            foreach (string compareName in compareNames)
            {
                if (compareName == name)
                {
                    retValue = true;
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Sorts helpers into three lists. Items with no clash and clashing items set to Overwrite
        /// are listed as imported, DoNotImport items as not imported, and Rename items as "old
        /// -&gt; new". A clashing item with any other action value appears in no list.
        /// </summary>
        private string GetSummaryFromImportAction(List<ImportHelper> importHelpers, string importType)
        {
            StringBuilder retValue = new StringBuilder();

            List<string> renameNames = new List<string>();
            List<string> importNames = new List<string>();
            List<string> notImportNames = new List<string>();

            foreach (ImportHelper helper in importHelpers)
            {
                if (helper.IsDuplicate)
                {
                    switch (helper.Action)
                    {
                        case ImportAction.DoNotImport:
                            notImportNames.Add(helper.MathDescription.Name);
                            break;
                        case ImportAction.Overwrite:
                            importNames.Add(helper.MathDescription.Name);
                            break;
                        case ImportAction.Rename:
                            StringBuilder renameChanel = new StringBuilder();
                            renameChanel.Append(helper.MathDescription.Name);
                            renameChanel.Append(" -> ");
                            renameChanel.Append(helper.NewName);
                            renameNames.Add(renameChanel.ToString());
                            break;
                    }
                }
                else
                {
                    importNames.Add(helper.MathDescription.Name);
                }
            }

            if (importNames.Count > 0)
            {
                // Each section starts with a blank line and pluralises the type name only when it
                // has more than one entry; for example, one item gives "channel" and two give
                // "channels".
                retValue.AppendLine();
                retValue.Append("The following ");
                retValue.Append(importType);
                if (importNames.Count > 1)
                {
                    retValue.Append("s");
                }
                retValue.Append(" will be imported:");
                retValue.AppendLine();

                foreach (string importedName in importNames)
                {
                    retValue.Append("\t");
                    retValue.Append(importedName);
                    retValue.AppendLine();
                }
            }

            if (renameNames.Count > 0)
            {
                retValue.AppendLine();
                retValue.Append("The following ");
                retValue.Append(importType);
                if (renameNames.Count > 1)
                {
                    retValue.Append("s");
                }
                retValue.Append(" will be renamed when imported:");
                retValue.AppendLine();

                foreach (string importedName in renameNames)
                {
                    retValue.Append("\t");
                    retValue.Append(importedName);
                    retValue.AppendLine();
                }
            }

            if (notImportNames.Count > 0)
            {
                retValue.AppendLine();
                retValue.Append("The following ");
                retValue.Append(importType);
                if (notImportNames.Count > 1)
                {
                    retValue.Append("s");
                }
                retValue.Append(" will not be imported:");
                retValue.AppendLine();

                foreach (string importedName in notImportNames)
                {
                    retValue.Append("\t");
                    retValue.Append(importedName);
                    retValue.AppendLine();
                }
            }

            return retValue.ToString();
        }

        /// <summary>
        /// Builds one MathDescription per helper to be imported, skipping DoNotImport clashes.
        /// Overwrite keeps the original name, and Rename takes NewName.
        /// </summary>
        private List<MathDescription> MathDescriptionsFromImportHelper(List<ImportHelper> importHelpers)
        {
            List<MathDescription> retValue = new List<MathDescription>();
            foreach (ImportHelper helper in importHelpers)
            {
                bool importValue = true;
                // The name change below is made on this new instance, not on
                // helper.MathDescription, so the helper keeps the name read from the file.
                MathDescription description = new MathDescription(helper.MathDescription);
                if (helper.IsDuplicate)
                {
                    if (helper.Action == ImportAction.DoNotImport)
                    {
                        importValue = false;
                    }
                    else if (helper.Action == ImportAction.Rename)
                    {
                        description.Name = helper.NewName;
                    }
                }

                if (importValue)
                {
                    retValue.Add(description);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Only files whose first serialized int equals this value are read past the version.
        /// </summary>
        private const int CurrentVersion = 1;
        /// <summary>
        /// Checks in order that the path is non-empty, ends in .pxa ignoring case (so "a.PXA"
        /// passes), and names an existing file. Only the first failure is recorded as an error, and
        /// IsFilePathValid follows the outcome.
        /// </summary>
        private void ValidateFilePath()
        {
            // Earlier errors are removed first, so only the result of this check remains.
            ClearErrors("FilePath");

            bool validPath = true;
            if (String.IsNullOrEmpty(FilePath))
            {
                AddError("FilePath", "File path cannot be empty.");
                validPath = false;
            }
            else if (!FilePath.EndsWith(".pxa", StringComparison.OrdinalIgnoreCase))
            {
                AddError("FilePath", "File path must have a .pxa extension.");
                validPath = false;
            }
            else if (!File.Exists(FilePath))
            {
                AddError("FilePath", "File does not exist");
                validPath = false;
            }

            if (validPath)
            {
                IsFilePathValid = true;
                ClearErrors("FilePath");
            }
            else
            {
                IsFilePathValid = false;
            }
        }

        /// <summary>
        /// Lets a definitions file bring in only the types an exported description holds: the
        /// description, its parameter values and its output properties. Any other type fails the
        /// read with a SerializationException, so the file is not imported.
        /// </summary>
        private sealed class DefinitionsBinder : SerializationBinder
        {
            /// <summary>
            /// Each allowed type is matched on both its full name and the simple name of its
            /// assembly.
            /// </summary>
            private static readonly Type[] s_definitionTypes =
            {
                typeof(int), typeof(double), typeof(bool), typeof(string), typeof(object[]),
                typeof(MathDescription), typeof(QuantifiedName), typeof(Quantity), typeof(ConstantWraper),
                typeof(ConstantWraper.ConstantType), typeof(ChannelProperties), typeof(EventSetProperties),
                typeof(MetricProperties), typeof(MetricOutputChannelProperties), typeof(ScalarAsChannelRegionMode),
                typeof(System.Drawing.Color)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Reduces a full assembly display name to its simple name, so version and key
                // details in the file do not affect matching.
                string assembly = new AssemblyName(assemblyName).Name;
                Type type = s_definitionTypes.FirstOrDefault(t => t.FullName == typeName && t.Assembly.GetName().Name == assembly);
                if (type == null)
                {
                    // Thrown for any type outside the list, ending the read in
                    // GetMathDescriptions' SerializationException handler.
                    throw new SerializationException("A definitions file does not hold the type " + typeName);
                }
                return type;
            }
        }
        #endregion //Private Methods

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached, with the given property name as the
        /// changed property.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
