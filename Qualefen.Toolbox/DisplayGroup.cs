/*
 * Pairs a group name with its alias names, and keeps an observable list of such groups with one
 * selected member. The selection is adjusted inside OnCollectionChanged before the base raises
 * CollectionChanged. Listeners therefore already see a valid SelectedGroup, and the SelectedGroup
 * notification arrives before the collection notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Qualefen.UI;

namespace Qualefen.Toolbox
{
    public class DisplayGroup
    {
        /// <summary>
        /// Both values are fixed after construction, and the alias collection is stored by
        /// reference as given.
        /// </summary>
        public DisplayGroup(string name, DataItemNameCollection aliases)
        {
            Name = name;
            Aliases = aliases;
        }

        public string Name
        {
            get;
            private set;
        }

        public DataItemNameCollection Aliases
        {
            get;
            private set;
        }
    }

    public class DisplayGroupCollection : ObservableCollection<DisplayGroup>
    {
        public DisplayGroupCollection() : base()
        {
        }

        public DisplayGroupCollection(IEnumerable<DisplayGroup> collection) : base(collection)
        {
        }

        /// <summary>
        /// Keeps SelectedGroup pointing at a member: the first item is picked when the first group
        /// arrives or when the selected group is removed or reset away. Replace actions leave the
        /// selection as it is.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems.Contains(SelectedGroup))
                    {
                        // FirstOrDefault gives null when the last group was removed, which clears
                        // the selection.
                        SelectedGroup = this.FirstOrDefault();
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset from Clear empties the list, so the selection becomes null. A
                    // selection that is already null is left alone even if groups remain.
                    if (SelectedGroup != null && !this.Contains(SelectedGroup))
                    {
                        SelectedGroup = this.FirstOrDefault();
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    if (SelectedGroup == null)
                    {
                        SelectedGroup = this.FirstOrDefault();
                    }
                    break;
            }

            base.OnCollectionChanged(e);
        }

        DisplayGroup m_selectedGroup;

        /// <summary>
        /// One instance is shared by every collection because it only carries the property name.
        /// </summary>
        static PropertyChangedEventArgs s_selectedGroupChangedEventArgs = new PropertyChangedEventArgs("SelectedGroup");

        public DisplayGroup SelectedGroup
        {
            get
            {
                return m_selectedGroup;
            }
            set
            {
                // Null is accepted to clear the selection; any other group must already be a
                // member, compared by reference.
                if (value != null && !this.Contains(value))
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                
                // Assigning the group that is already selected raises nothing.
                if (value != m_selectedGroup)
                {
                    m_selectedGroup = value;
                    OnPropertyChanged(s_selectedGroupChangedEventArgs);
                }
            }
        }
    }
}
