using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DordaVio.Toolbox.AdvancedMath.Properties;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Holds this workbook's folders, the all-workbook folders and the intellisense libraries.
    /// Workbook folders travel with the workbook through the SerializationInfo Save and Load. The
    /// others are kept in the user's application settings.
    /// </summary>
    internal class AdvancedMathSettingsHelper
    {
        /// <summary>
        /// This list will contain the list of folders used when the workbook is saved.
        /// </summary>
        private List<FolderProperties> m_thisWorkbookFolders = new List<FolderProperties>();

        /// <summary>
        /// This list will contain the list of folders used when a new workbook is opened.
        /// </summary>
        private List<FolderProperties> m_allWorkbookFolders = new List<FolderProperties>();

        /// <summary>
        /// This list will contain the combined list of both lists that are used 
        /// by the Advanced Math Settings when the user presses the settings button.
        /// </summary>
        private List<FolderProperties> m_foldersList = new List<FolderProperties>();


        /// <summary>
        /// This list contains a list of libraries for intellisense
        /// </summary>
        private List<LibraryProperties> m_librariesList = new List<LibraryProperties>();

        /// <summary>
        /// Contains list of all opened files and whether they are required to be renamed when the user updates the settings.
        /// </summary>
        private IDictionary<string, bool> m_fileList = new Dictionary<string, bool>();

        /// <summary>
        /// Set whenever a source list changes. Folders rebuilds the merged list only while this is
        /// true.
        /// </summary>
        bool m_foldersListDirty = false;

        /// <summary>
        /// True when this workbook's folder set changed. SettingsChanged then raises
        /// AdvancedMathFoldersChanged and clears the flag.
        /// </summary>
        bool m_localSettingsChanged = false;

        public AdvancedMathSettingsHelper()
        {
            // Settings are upgraded before being read, so folders and libraries from an earlier
            // version are loaded.
            UpgradeSettings();
            RetreiveGlobalFolders();
            RetreiveLibraries();
        }

        public List<FolderProperties> Folders
        {
            get
            {
                //This is being done simply because we have two different lists, this list which is sent to the
                //settings control and the other folder list which is stored outside of the workbook in user space.
                //This list is a combination of those lists but has to updated when needed. It will only be updated
                //when we are dirty rather than every time a call to this is made.

                //To do this we copy the local folders list and create a new one for each entry. This is done so
                //that if the user decides to cancel out of the setting editing we can just revert back to the original
                //list.

                //Then we check our user configs folder list. For each folder we check to see whether the folder has
                //not already been added to our final list. Two folders with the same path are treated as the same
                //folder, which is then marked as used by both.
                if (m_foldersListDirty)
                {
                    // Example: workbook folders A and user folders A and B give A marked Both,
                    // then B. The entries are copies, so the source lists stay untouched until
                    // UpdateSettings.
                    m_foldersList.Clear();
                    foreach (FolderProperties fp in m_thisWorkbookFolders)
                    {
                        FolderProperties newProps = new FolderProperties(fp);
                        m_foldersList.Add(newProps);
                    }

                    foreach (FolderProperties fp in m_allWorkbookFolders)
                    {
                        bool found = false;
                        foreach (FolderProperties exFolder in m_foldersList)
                        {
                            if (exFolder != null
                                && exFolder.Source == fp.Source)
                            {
                                exFolder.FolderUse = FolderProperties.FolderUsage.Both;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            FolderProperties newProps = new FolderProperties(fp);
                            m_foldersList.Add(newProps);
                        }
                    }

                    m_foldersListDirty = false;
                }

                return m_foldersList;
            }
        }

        public IDictionary<string, bool> OpenFiles
        {
            get { return m_fileList; }
        }

        public List<LibraryProperties> Libraries
        {
            get { return m_librariesList; }
        }

        public void AddFolder(FolderProperties folderProperties)
        {
            // Duplicates are judged by Source against the merged list. A folder already listed is
            // ignored without notice.
            if (!FolderExists(folderProperties.Source))
            {
                switch (folderProperties.FolderUse)
                {
                    case FolderProperties.FolderUsage.ThisWorkbook:
                        m_thisWorkbookFolders.Add(folderProperties);
                        // Only workbook folders set this flag. All-workbook folders are saved to
                        // the user settings but do not raise AdvancedMathFoldersChanged.
                        m_localSettingsChanged = true;
                        break;
                    case FolderProperties.FolderUsage.AllWorkbooks:
                        m_allWorkbookFolders.Add(folderProperties);
                        break;
                    case FolderProperties.FolderUsage.Both:
                        m_thisWorkbookFolders.Add(folderProperties);
                        // The user list gets its own copy, so editing one entry does not change
                        // the other list.
                        FolderProperties newProps = new FolderProperties(folderProperties);
                        m_allWorkbookFolders.Add(newProps);
                        m_localSettingsChanged = true;
                        break;
                    default:
                        break;
                }

                m_foldersListDirty = true;

                SettingsChanged();
            }
        }

        public void RemoveFolder(FolderProperties folderProperties)
        {
            foreach (FolderProperties fp in m_thisWorkbookFolders)
            {
                if (fp.Source == folderProperties.Source)
                {
                    // The loop must stop right after Remove, because continuing a foreach over a
                    // changed List throws InvalidOperationException. Only the first match by
                    // Source is removed.
                    m_thisWorkbookFolders.Remove(fp);
                    m_localSettingsChanged = true;
                    break;
                }
            }

            foreach (FolderProperties fp in m_allWorkbookFolders)
            {
                if (fp.Source == folderProperties.Source)
                {
                    m_allWorkbookFolders.Remove(fp);
                    break;
                }
            }

            m_foldersListDirty = true;

            SettingsChanged();
        }

        public void UpdateSettings()
        {
            // Copy folder properties for this workbook to an array
            FolderProperties[] folderPropertiesArray = new FolderProperties[m_thisWorkbookFolders.Count];
            // Rebuilds both source lists from the merged list as edited in the settings control.
            // The old workbook list is kept here to tell whether the workbook folders changed.
            m_thisWorkbookFolders.CopyTo(folderPropertiesArray);

            // Clear this workbook and application workbooks settings list
            m_thisWorkbookFolders.Clear();
            m_allWorkbookFolders.Clear();

            // Process settings that may have changed, note that the tab will already have been updated
            // so don't need to worry about that, just local file changes and or new settings.
            foreach (FolderProperties fp in m_foldersList)
            {
                switch (fp.FolderUse)
                {
                    case FolderProperties.FolderUsage.ThisWorkbook:
                        m_thisWorkbookFolders.Add(new FolderProperties(fp));
                        break;
                    case FolderProperties.FolderUsage.AllWorkbooks:
                        m_allWorkbookFolders.Add(new FolderProperties(fp));
                        break;
                    case FolderProperties.FolderUsage.Both:
                        // A Both entry goes into the workbook list and into the user list, each
                        // as its own copy of the merged entry.
                        m_thisWorkbookFolders.Add(new FolderProperties(fp));
                        FolderProperties newProps = new FolderProperties(fp);
                        m_allWorkbookFolders.Add(newProps);
                        break;
                    default:
                        break;
                }
            }

            //If our folder array has changed then the local settings has changed..
            if (folderPropertiesArray.Length != m_thisWorkbookFolders.Count)
            {
                m_localSettingsChanged = true;
            }

            // Check local settings built flag
            if (!m_localSettingsChanged)
            {
                // With equal counts, the set still counts as changed when an earlier folder's
                // Source is gone or its Build flag differs.
                foreach (FolderProperties fp in folderPropertiesArray)
                {
                    bool exists = false;
                    foreach (FolderProperties localFP in m_thisWorkbookFolders)
                    {
                        if (fp.Source == localFP.Source)
                        {
                            exists = true;

                            if (fp.Build != localFP.Build)
                            {
                                m_localSettingsChanged = true;
                                break;
                            }
                        }
                    }

                    if (!exists || m_localSettingsChanged)
                    {
                        m_localSettingsChanged = true;
                        break;
                    }
                }
            }
            m_foldersListDirty = true;
            SettingsChanged();
        }

        public void SettingsChanged()
        {
            // User settings are saved on every change, even when only workbook folders changed.
            Save();

            if (m_localSettingsChanged)
            {
                OnAdvancedMathFoldersChanged(EventArgs.Empty);
                // Cleared after raising, so the next change is detected afresh.
                m_localSettingsChanged = false;
            }
        }

        bool FolderExists(string folderPath)
        {
            bool exists = false;
            foreach (FolderProperties fp in m_foldersList)
            {
                if (fp != null
                    && fp.Source == folderPath)
                {
                    exists = true;
                    break;
                }
            }

            return exists;
        }

        public void AddLibrary(LibraryProperties libraryProps)
        {
            if (!LibraryExists(libraryProps.Source))
            {
                m_librariesList.Add(libraryProps);
                SettingsChanged();
            }
        }

        public void RemoveLibrary(LibraryProperties libraryProps)
        {
            m_librariesList.Remove(libraryProps);
            SettingsChanged();
        }

        public void ClearLibraries()
        {
            m_librariesList.Clear();
            SettingsChanged();
        }

        public void ClearLocalSettings()
        {
            // Does not save or raise AdvancedMathFoldersChanged. It only marks the merged list for
            // a rebuild.
            if (m_thisWorkbookFolders.Count > 0)
            {
                m_thisWorkbookFolders.Clear();
                m_foldersListDirty = true;
            }
        }

        bool LibraryExists(string libraryPath)
        {
            // Sources are compared with string.Equals, so paths that differ only in case count as
            // different libraries.
            return m_librariesList.Any(l => l.Source.Equals(libraryPath));
        }

        #region Serialization/Deserialization

        public void Save(SerializationInfo info, StreamingContext context)
        {
            int version = 1;
            info.AddValue("Folder Properties Version", version);

            info.AddValue("Folder Properties Count", m_thisWorkbookFolders.Count);
            int index = 1;

            foreach (FolderProperties fp in m_thisWorkbookFolders)
            {
                if (fp != null)
                {
                    // Keys run "FolderProperty1", "FolderProperty2" and so on from 1, matching the
                    // loop in Load.
                    string fpKey = string.Format("{0}{1}", "FolderProperty", index);
                    info.AddValue(fpKey, fp);

                    index++;
                }
            }
        }

        public void Load(SerializationInfo info, StreamingContext context)
        {
            // Replaces the workbook folders with those stored in the workbook.
            m_thisWorkbookFolders.Clear();
            int version = info.GetInt32("Folder Properties Version");

            int count = info.GetInt32("Folder Properties Count");
            for (int i = 1; i <= count; i++)
            {
                string key = string.Format("{0}{1}", "FolderProperty", i);
                FolderProperties fp = info.GetValue(key, typeof(FolderProperties)) as FolderProperties;
                if (fp != null)
                {
                    m_thisWorkbookFolders.Add(fp);
                }
            }

            if (count > 0)
            {
                m_foldersListDirty = true;
            }

            // Loading is not a user change, so it is not followed by AdvancedMathFoldersChanged.
            m_localSettingsChanged = false;
        }
        #endregion

        private void Save()
        {
            // The collections are recreated each time, so entries removed from the lists also
            // disappear from the saved settings. Only all-workbook folders are written here.
            Settings.Default.FolderProperties = new System.Collections.Specialized.StringCollection();
            foreach (FolderProperties fp in m_allWorkbookFolders)
            {
                if (fp != null)
                {
                    Settings.Default.FolderProperties.Add(SerializeObject(fp, typeof(FolderProperties)));
                }
            }

            Settings.Default.LibraryProperies = new System.Collections.Specialized.StringCollection();
            foreach (LibraryProperties lp in m_librariesList)
            {
                if (lp != null)
                {
                    Settings.Default.LibraryProperies.Add(SerializeObject(lp, typeof(LibraryProperties)));
                }
            }

            Settings.Default.Save();
        }

        private void UpgradeSettings()
        {
            if (Settings.Default.AdvancedMathFirstRun)
            {
                // Upgrade copies values from an earlier version's user.config. If the flag is
                // still set afterwards, no earlier settings were found that way.
                Settings.Default.Upgrade();

                if (Settings.Default.AdvancedMathFirstRun)
                {
                    // Saving writes this version's user.config, which makes its directory the most
                    // recently written one. That is why Skip(1) below passes over it. The flag
                    // ends up true again.
                    Settings.Default.AdvancedMathFirstRun = false;
                    Settings.Default.Save();
                    Settings.Default.AdvancedMathFirstRun = true;
                    Settings.Default.Save();

                    // Find the users previous settings folder
                    System.Reflection.Assembly a = System.Reflection.Assembly.GetEntryAssembly();
                    var companyAttribute = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<System.Reflection.AssemblyCompanyAttribute>(a);
                    string companyName = companyAttribute?.Company.Replace(' ', '_');
                    if (string.IsNullOrWhiteSpace(companyName))
                        companyName = "Qualefen_Electronics_Ltd";

                    string commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string assemblyName = Path.GetFileName(a.Location).Replace(' ', '_');
                    DirectoryInfo appDataDi = new DirectoryInfo(commonAppDataPath);
                    DirectoryInfo folder = appDataDi.EnumerateDirectories(companyName).FirstOrDefault();
                    if (folder != null)
                    {
                        var settingsDirectories = folder.EnumerateDirectories(assemblyName + "*").OrderByDescending(di => di.LastWriteTime);
                        bool isSettingsCopiedAndUpgraded = false;
                        foreach (DirectoryInfo settingsVersionDirectory in settingsDirectories.Skip(1))
                        {
                            foreach (DirectoryInfo versionDirectory in settingsVersionDirectory.EnumerateDirectories().OrderByDescending(di => di.Name))
                            {
                                FileInfo settingsFile = versionDirectory.EnumerateFiles("user.config").FirstOrDefault();
                                if (settingsFile != null)
                                {
                                    // settingsDirectories is enumerated again here, so the newest
                                    // directory receives the copy.
                                    var assemblyDirectory = settingsDirectories.FirstOrDefault();
                                    var newDirectory = assemblyDirectory.CreateSubdirectory(versionDirectory.Name);
                                    settingsFile.CopyTo(Path.Combine(newDirectory.FullName, "user.config"), true);
                                    Settings.Default.Upgrade();
                                    //Copy file and call upgrade
                                    isSettingsCopiedAndUpgraded = true;
                                    break;
                                }
                            }

                            if (isSettingsCopiedAndUpgraded)
                                break;
                        }
                    }
                }

                // Still set when no earlier settings were carried over. A "My Advanced Math"
                // folder in Documents is then created and added as the first script folder.
                if (Settings.Default.AdvancedMathFirstRun)
                {
                    // Create the first user "scripts" folder.
                    string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string myAdvancedMathFolder = Path.Combine(personal, "My Advanced Math");
                    if (!Directory.Exists(myAdvancedMathFolder))
                    {
                        Directory.CreateDirectory(myAdvancedMathFolder);
                    }

                    DirectoryInfo di = new DirectoryInfo(myAdvancedMathFolder);
                    FolderProperties folderProperties = new FolderProperties(di.Name, di.FullName);
                    // AddFolder saves the settings, so this folder is present when
                    // RetreiveGlobalFolders reads them.
                    AddFolder(folderProperties);
                    Settings.Default.AdvancedMathFirstRun = false;
                    Settings.Default.Save();
                }
            }
        }

        private void RetreiveGlobalFolders()
        {
            // Cleared first so that a repeated call does not duplicate entries.
            m_allWorkbookFolders.Clear();
            if (Settings.Default.FolderProperties != null)
            {
                for (int i = 0; i < Settings.Default.FolderProperties.Count; ++i)
                {
                    string folderPropSerial = Settings.Default.FolderProperties[i];
                    if (folderPropSerial != null)
                    {
                        FolderProperties folderProperties = DeserializeObject<FolderProperties>(folderPropSerial);
                        if (folderProperties != null)
                        {
                            m_allWorkbookFolders.Add(folderProperties);
                            m_foldersListDirty = true;
                        }
                    }
                }
            }
        }

        private void RetreiveLibraries()
        {
            m_librariesList.Clear();
            if (Settings.Default.LibraryProperies != null)
            {
                for (int i = 0; i < Settings.Default.LibraryProperies.Count; ++i)
                {
                    string libraryPropSerial = Settings.Default.LibraryProperies[i];
                    if (libraryPropSerial != null)
                    {
                        LibraryProperties libraryProperties = DeserializeObject<LibraryProperties>(libraryPropSerial);
                        if (libraryProperties != null)
                        {
                            m_librariesList.Add(libraryProperties);
                            m_foldersListDirty = true;
                        }
                    }
                }
            }
        }

        private T DeserializeObject<T>(string serializedXML)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter stringWriter = new StringWriter(new StringBuilder());
            // DTDs are prohibited and no resolver is set, so no external entities are fetched
            // while reading settings XML.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            T properties = (T)serializer.Deserialize(XmlReader.Create(new StringReader(serializedXML), readerSettings));
            return properties;
        }

        private string SerializeObject(object properties, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            StringWriter stringWriter = new StringWriter(new StringBuilder());
            serializer.Serialize(stringWriter, properties);
            return stringWriter.ToString();
        }

        private void OnAdvancedMathFoldersChanged(EventArgs e)
        {
            if (AdvancedMathFoldersChanged != null)
            {
                AdvancedMathFoldersChanged(this, e);
            }
        }

        // Raised when the folders used by this workbook change.
        public event EventHandler AdvancedMathFoldersChanged;
    }
}
