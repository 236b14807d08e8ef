/*
 * Adds a selection flag to a model-backed view model. Setting a new value raises IsSelectedChanged
 * first and PropertyChanged second.
 */
using System;
using DordaVio.Toolbox.Controls.Controls;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// A view model the user can tick or select in a list.
    /// </summary>
    public abstract class SelectableViewModelBase : ViewModelBase, ISelectable
    {
        private bool m_isSelected;

        protected SelectableViewModelBase(object model)
            : base(model)
        {
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // An unchanged value returns early, so writing back the same value raises no
                // events.
                if (value != m_isSelected)
                {
                    m_isSelected = value;
                    IsSelectedChanged?.Invoke(this, EventArgs.Empty);
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public event EventHandler IsSelectedChanged;
    }
}
