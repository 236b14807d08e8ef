using System.Collections.Generic;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    /// <summary>
    /// One section of the import or export wizard (e.g. the alarms): its rows, and whether any of
    /// them clashes with an existing definition.
    /// </summary>
    public sealed class ImportExportCollection : NotifyPropertyChangedBase
    {
        private bool m_hasConflicts;

        public ImportExportCollection(IEnumerable<ImportExportDefinitionViewModel> items)
        {
            Items = items;
        }

        public string Name { get; internal set; }

        public IEnumerable<ImportExportDefinitionViewModel> Items { get; }

        public bool HasConflicts
        {
            get { return m_hasConflicts; }
            set
            {
                if (value != m_hasConflicts)
                {
                    m_hasConflicts = value;
                    OnPropertyChanged("HasConflicts");
                }
            }
        }
    }
}
