/*
 * ImportHelper pairs one MathDescription being imported with the user's chosen ImportAction and
 * replacement name, for binding in a UI. Action and NewName raise PropertyChanged only when the
 * value actually changes, while MathDescription and IsDuplicate are fixed by the constructor.
 * Action starts as Rename, and ImportActions offers Overwrite, Rename and DoNotImport in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    public class ImportHelper : INotifyPropertyChanged
    {
        public ImportHelper(MathDescription mathDescription, bool duplicate, string newName)
        {
            m_mathDescription = mathDescription;
            m_duplicate = duplicate;
            m_newName = newName;
            this.ImportActions = new List<DordaVio.Toolbox.AdvancedMath.ImportAction>
                { ImportAction.Overwrite, ImportAction.Rename, ImportAction.DoNotImport };
        }

        public MathDescription MathDescription
        {
            get { return m_mathDescription; }
        }

        public ImportAction Action
        {
            get { return m_importAction; }
            set
            {
                // The equality guard prevents redundant notifications, and repeated set/notify
                // cycles in two-way bindings.
                if (m_importAction != value)
                {
                    m_importAction = value;
                    this.OnPropertyChanged("Action");
                }
            }
        }

        public string NewName
        {
            get { return m_newName; }
            set
            {
                // String comparison is by value, so assigning an equal string raises no event.
                if (m_newName != value)
                {
                    m_newName = value;
                    this.OnPropertyChanged("NewName");
                }
            }
        }

        public bool IsDuplicate
        {
            get { return m_duplicate; }
        }

        public List<ImportAction> ImportActions { get; set; }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private MathDescription m_mathDescription;
        private ImportAction m_importAction = ImportAction.Rename;
        private string m_newName;
        private bool m_duplicate;
    }
}
