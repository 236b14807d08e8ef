using System;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    /// <summary>
    /// A row of the import and export wizards: a definition the user can tick, under the name it
    /// will have, with a description.
    /// </summary>
    public abstract class ImportExportDefinitionViewModel : SelectableViewModelBase
    {
        private string m_name;

        protected ImportExportDefinitionViewModel(Definition definition)
            : base(definition)
        {
            Definition = definition;
            m_name = definition.Name;
        }

        public Definition Definition { get; }

        public string Name
        {
            get { return m_name; }
            set
            {
                if (value != m_name)
                {
                    m_name = value;
                    NameChanged?.Invoke(this, EventArgs.Empty);
                    OnPropertyChanged("Name");
                }
            }
        }

        public event EventHandler NameChanged;

        public virtual string Description
        {
            get { return string.Empty; }
        }
    }
}
