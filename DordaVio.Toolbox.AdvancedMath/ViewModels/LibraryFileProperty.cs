/*
 * Wraps one file path for display in a property grid. It exposes the name, the location, the
 * read-only and existence flags, and version resource fields, all as strings. Version data is read
 * only when the file exists at construction; otherwise the three version fields return empty
 * strings. IsSelected starts true and raises its own IsSelectedChanged event before
 * PropertyChanged whenever it changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    public class LibraryFileProperty : INotifyPropertyChanged
    {
        private bool m_isSelected;
        private readonly FileInfo m_fileInfo;
        private readonly FileVersionInfo m_fileVersionInfo;

        public LibraryFileProperty(string fileName)
        {
            // FileInfo caches the file state when it is first read. Exists and IsReadOnly
            // therefore reflect the file as it was then, not live.
            m_fileInfo = new FileInfo(fileName);
            if (m_fileInfo.Exists)
            {
                m_fileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
            }
            // This runs in the constructor, before any handler can subscribe, so this first change
            // notifies no one.
            IsSelected = true;
        }

        //These are all public properties so that they can be shown in the property grid.
        public string Name => m_fileInfo.Name;

        public string Directory => m_fileInfo.DirectoryName;

        [DisplayName("Full Name")]
        public string FullName => m_fileInfo.FullName;

        [DisplayName("Read Only")]
        public string IsReadOnly => m_fileInfo.IsReadOnly.ToString();
       
        public string Exists => m_fileInfo.Exists.ToString();

        [DisplayName("Company Name")]
        public string CompanyName => m_fileVersionInfo != null ? m_fileVersionInfo.CompanyName : "";

        [DisplayName("File Version")]
        public string FileVersion => m_fileVersionInfo != null ? m_fileVersionInfo.FileVersion : "";
       
        public string Comments => m_fileVersionInfo != null ? m_fileVersionInfo.Comments : "";

        /// <summary>
        /// Hidden from the property grid while still available for binding.
        /// </summary>
        [Browsable(false)]
        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    IsSelectedChanged?.Invoke(this, new EventArgs());
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public event EventHandler IsSelectedChanged;
        
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
