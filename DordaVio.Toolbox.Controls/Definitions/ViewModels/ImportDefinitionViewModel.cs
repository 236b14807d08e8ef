using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    /// <summary>
    /// A definition read from an import file. One whose name clashes (<see cref="IsConflict"/>)
    /// is either renamed or overwrites the definition of that name (<see cref="Action"/>).
    /// </summary>
    public abstract class ImportDefinitionViewModel : ImportExportDefinitionViewModel
    {
        private ImportAction m_action;

        protected ImportDefinitionViewModel(Definition definition)
            : base(definition)
        {
            IsSelected = true;
        }

        public bool IsConflict { get; set; }

        public ImportAction Action
        {
            get { return m_action; }
            set
            {
                if (value != m_action)
                {
                    m_action = value;
                    ActionChanged?.Invoke(this, EventArgs.Empty);
                    OnPropertyChanged("Action");
                }
            }
        }

        public event EventHandler ActionChanged;

        /// <summary>
        /// Marks the name as wrong when, for a selected definition, it is empty, is used by another
        /// selected definition of the file, or (when renaming) is used by an existing definition.
        /// </summary>
        public void Validate(IEnumerable<ImportDefinitionViewModel> imported, IEnumerable<Definition> existing)
        {
            if (IsSelected && string.IsNullOrWhiteSpace(Name))
            {
                SetPropertyError("Name", DefinitionsResources.NoNameSet);
            }
            else if (IsSelected && (imported.Any(i => i != this && i.IsSelected && i.Name == Name) ||
                (Action == ImportAction.Rename && existing.Any(d => d.Name == Name))))
            {
                SetPropertyError("Name", DefinitionsResources.DuplicateName);
            }
            else
            {
                ClearPropertyError("Name");
            }
        }
    }
}
