using System;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Represents the name and source of a file.
    /// </summary>
    [Serializable]
    public class FileProperties : INotifyPropertyChanged
    {
        #region Fields

        string m_name;
        string m_source;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileProperties" /> class.
        /// </summary>
        public FileProperties()
        {
            // Empty strings rather than null, so readers need no null checks.
            m_name = String.Empty;
            m_source = String.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileProperties" /> class.
        /// </summary>
        public FileProperties(string name, string source)
        {
            // No PropertyChanged is raised here, and null is stored as given.
            m_name = name;
            m_source = source;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [ReadOnly(true)]
        public string Name
        {
            get
            {
                return m_name;
            }
            // ReadOnly(true) only affects designers such as a property grid; code can still set
            // this.
            set
            {
                // Ordinal value comparison; assigning an equal string raises no notice.
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        [ReadOnly(true)]
        public string Source
        {
            get
            {
                return m_source;
            }
            set
            {
                if (m_source != value)
                {
                    m_source = value;
                    OnPropertyChanged("Source");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
