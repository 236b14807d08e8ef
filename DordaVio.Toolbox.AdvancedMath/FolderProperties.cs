/*
 * FolderProperties records a named folder location, which workbooks use it (FolderUse) and whether
 * it is built. New instances default to AllWorkbooks and Build Yes. The copy constructor copies
 * all four values from another instance through its properties. Name and Source are marked
 * read-only for a property grid but stay settable from code.
 */
using System;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// The debugger shows an instance as, for example, "Default:  (Yes)" for a default-constructed
    /// one.
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("{Name}: {Source} ({Build})")]
    public sealed class FolderProperties
    {
        private string m_name;
        private string m_folderLocation;
        private FolderUsage m_folderUsedBy;
        private BuildFolder m_buildFolder;

        /// <summary>
        /// Uses the name "Default" and an empty location, and through the main constructor the
        /// usage and build defaults.
        /// </summary>
        public FolderProperties()
            : this("Default", string.Empty)
        { }

        public FolderProperties(string name, string folderlocation)
        {
            m_name = name;
            m_folderLocation = folderlocation;
            m_folderUsedBy = FolderUsage.AllWorkbooks;
            m_buildFolder = BuildFolder.Yes;
        }

        /// <summary>
        /// Takes a field-by-field copy; a null argument throws when its Name is read.
        /// </summary>
        public FolderProperties(FolderProperties folderProperties)
        {
            m_name = folderProperties.Name;
            m_folderLocation = folderProperties.Source;
            m_folderUsedBy = folderProperties.FolderUse;
            m_buildFolder = folderProperties.Build;
        }

        [System.ComponentModel.ReadOnly(true)]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [System.ComponentModel.ReadOnly(true)]
        public string Source
        {
            get { return m_folderLocation; }
            set { m_folderLocation = value; }
        }

        [System.ComponentModel.DisplayName("Folder Use")]
        public FolderUsage FolderUse
        {
            get { return m_folderUsedBy; }
            set { m_folderUsedBy = value; }
        }

        public BuildFolder Build
        {
            get { return m_buildFolder; }
            set { m_buildFolder = value; }
        }

        public enum BuildFolder
        {
            Yes,
            No
        }

        [TypeConverter(typeof(DordaVio.Forms.EnumDisplayNameConverter))]
        public enum FolderUsage
        {
            [Description("This Workbook")]
            ThisWorkbook,

            [Description("All Workbooks")]
            AllWorkbooks,

            [Description("Both")]
            Both
        }

    }
}
