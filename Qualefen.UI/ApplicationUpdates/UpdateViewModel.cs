/*
 * Holds the selection state for one available update and reports each IsSelected change to the
 * service view model, which then re-evaluates its commands. If the update belongs to a group that
 * does not allow side-by-side installation, selecting it clears every other selection in that
 * group, so the group behaves like radio buttons.
 */
using Qualefen.Infrastructure.ApplicationUpdates;
using System.ComponentModel;

namespace Qualefen.UI.ApplicationUpdates
{
    public class UpdateViewModel : INotifyPropertyChanged
    {
        private UpdatesServiceViewModel m_service;
        private bool m_isSelected;

        private static readonly PropertyChangedEventArgs s_isSelectedChanged = new PropertyChangedEventArgs(nameof(IsSelected));

        /// <summary>
        /// An ungrouped update leaves Group null, so selecting it never touches other items.
        /// </summary>
        public UpdateViewModel(UpdatesServiceViewModel service, IAvailableUpdate update)
        {
            m_service = service;
            Update = update;
        }

        public UpdateViewModel(UpdatesServiceViewModel service, UpdateGroupViewModel group, IAvailableUpdate update)
        {
            m_service = service;
            Update = update;
            Group = group;
        }

        public IAvailableUpdate Update { get; }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // This guard ends the recursion: siblings set to false that are already false
                // return here at once.
                if (value != m_isSelected)
                {
                    m_isSelected = value;
                    if (value) // if we are selecting this item
                    {
                        // if this update belongs to a group and does not support side by side
                        if (Group?.Group.AllowSideBySideInstallation == false)
                        {
                            // deselect any other item in group
                            foreach (var update in Group.Updates)
                            {
                                if (update != this)
                                {
                                    update.IsSelected = false;
                                }
                            }
                        }
                    }

                    // This runs after the siblings are deselected, so the service sees the final
                    // selection. For example, in a group of three with B selected, selecting A
                    // first turns B off, which runs UpdateCommands once; C is already false and
                    // does nothing; then A's own call runs.
                    m_service.UpdateCommands();
                    PropertyChanged?.Invoke(this, s_isSelectedChanged);
                }
            }
        }

        public UpdateGroupViewModel Group { get; }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
