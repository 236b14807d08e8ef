/*
 * Holds the view-model state for editing one kind of math description (channels, events or
 * metrics, chosen by the view type) kept by the shared AdvancedMathManager. The constructor wraps
 * each stored description in a MathDescriptionViewModelItem, and Add, Copy and Remove edit that
 * working list, hooking or unhooking each item's name-request and dirty events. Apply writes the
 * whole list back to the manager, replacing what it held for that view type. Changes to
 * SelectedItems drive SelectedItem and the two enable flags, and changes to the item list keep
 * Count current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DordaVio.Toolbox.AdvancedMath.ViewModels;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Dispose unhooks and disposes every item still in the list.
    /// </summary>
    public class FunctionViewerControlHelper : INotifyPropertyChanged, IDisposable
    {
        #region events

        /// <summary>
        /// Raised when Notify is called.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with this helper as sender when any item reports a dirty change, and after
        /// Remove.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionViewerControlHelper"/> class.
        /// </summary>
        public FunctionViewerControlHelper(BasicViewType viewType)
            :base()
        {
            m_viewType = viewType;

            // Both subscriptions are made before PopulateDescriptions, so Count already tracks the
            // items it adds.
            SelectedItems.CollectionChanged += new NotifyCollectionChangedEventHandler(
                                                (sender, e) =>
                                                {
                                                    UpdateLibraryPropertyGrid();
                                                });

            m_mathDescriptionItems.CollectionChanged += (sender, e) => UpdateCount();
            m_isTextBoxEnabled = false;
            m_isFunctionsComboBoxEnabled = false;
            // The manager has to be set before PopulateDescriptions reads from it.
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            PopulateDescriptions();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Items are unhooked and disposed but left in the collection.
        /// </summary>
        public void Dispose()
        {
            foreach (MathDescriptionViewModelItem item in MathDescriptionItems)
            {
                item.LatestNamesRequested -= item_LatestNamesRequested;
                item.IsDirtyChanged -= item_IsDirtyChanged;
                item.Dispose();
            }
        }

        #endregion

        #region Collections

        public ObservableCollection<MathDescriptionViewModelItem> MathDescriptionItems
        {
            get { return m_mathDescriptionItems; }
        }

        public ObservableCollection<MathDescriptionViewModelItem> SelectedItems
        {
            get { return m_selectedItems; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this does not change SelectedItems.
        /// </summary>
        public MathDescriptionViewModelItem SelectedItem
        {
            get { return m_selectedItem; }
            set
            {
                if (m_selectedItem != value)
                {
                    m_selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Changed only by UpdateCount, through the item list's CollectionChanged.
        /// </summary>
        public int Count
        {
            get { return m_count; }
            private set
            {
                if (m_count != value)
                {
                    m_count = value;
                    OnPropertyChanged("Count");
                }
            }
        }
        public bool IsTextBoxEnabled
        {
            get { return m_isTextBoxEnabled; }
            set
            {
                if (m_isTextBoxEnabled != value)
                {
                    m_isTextBoxEnabled = value;
                    OnPropertyChanged("IsTextBoxEnabled");
                }
            }
        }
        public bool IsFunctionsComboBoxEnabled
        {
            get { return m_isFunctionsComboBoxEnabled; }
            set
            {
                if (m_isFunctionsComboBoxEnabled != value)
                {
                    m_isFunctionsComboBoxEnabled = value;
                    OnPropertyChanged("IsFunctionsComboBoxEnabled");
                }
            }
        }
        #endregion // Properties

        #region public methods

        /// <summary>
        /// Each item's Apply result is wrapped in a new MathDescription, in list order, and the
        /// resulting list replaces the manager's list for this view type. A view type other than
        /// the three listed writes nothing.
        /// </summary>
        internal void Apply()
        {
            List<MathDescription> descriptions = new List<MathDescription>();
            foreach (MathDescriptionViewModelItem item in MathDescriptionItems)
            {
                descriptions.Add(new MathDescription(item.Apply()));
            }

            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    m_advancedMathManager.ChannelMathDescriptions = descriptions;
                    break;
                case BasicViewType.Events:
                    m_advancedMathManager.EventMathDescriptions = descriptions;
                    break;
                case BasicViewType.Metrics:
                    m_advancedMathManager.MetricMathDescriptions = descriptions;
                    break;
            }
        }

        internal void Add()
        {
            // The name is built from the base text and the names already in the list.
            string name = DordaVio.NumberedNameGenerator.Generate("AdvancedMath", m_mathDescriptionItems.Select(m => m.Name));
            MathDescriptionViewModelItem item = new MathDescriptionViewModelItem(m_viewType, name);
            item.LatestNamesRequested += new EventHandler(item_LatestNamesRequested);
            item.IsDirtyChanged += item_IsDirtyChanged;
            m_mathDescriptionItems.Add(item);
            // Making the new item SelectedItem does not add it to SelectedItems, so the enable
            // flags stay as they were.
            SelectedItem = item;
        }

        internal void Remove()
        {
            // A snapshot of the selection is iterated, so the loop is not affected if removing
            // items changes SelectedItems.
            List<MathDescriptionViewModelItem> itemList = new List<MathDescriptionViewModelItem>();
            itemList.AddRange(SelectedItems);

            foreach (MathDescriptionViewModelItem item in itemList)
            { 
                item.LatestNamesRequested -= item_LatestNamesRequested;
                item.IsDirtyChanged -= item_IsDirtyChanged;
                item.Dispose(); 
                m_mathDescriptionItems.Remove(item);
            }

            // Clearing the selection triggers UpdateLibraryPropertyGrid, which sets SelectedItem
            // to null and disables the text box and combo box.
            m_selectedItems.Clear();

            // Raised even when nothing was selected and nothing was removed.
            if (IsDirtyChanged != null)
            {
                IsDirtyChanged(this, EventArgs.Empty);
            }
        }

        internal void Copy()
        {
            if (m_selectedItems != null)
            {
                MathDescriptionViewModelItem newItem = null;
                foreach (MathDescriptionViewModelItem item in SelectedItems)
                {
                    // Names are computed one at a time, so the name list includes copies already
                    // added earlier in this loop.
                    string name = DordaVio.NumberedNameGenerator.Generate(item.Name + "_Copy", m_mathDescriptionItems.Select(m => m.Name));
                    // The clone gets the same event hookups as a new item before it is added.
                    MathDescriptionViewModelItem copyItem = (MathDescriptionViewModelItem)item.Clone();
                    copyItem.LatestNamesRequested += new EventHandler(item_LatestNamesRequested);
                    copyItem.IsDirtyChanged += item_IsDirtyChanged;
                    copyItem.Name = name;

                    m_mathDescriptionItems.Add(copyItem);
                    newItem = copyItem;
                }

                // The last copy becomes SelectedItem; with no selected items this sets
                // SelectedItem to null.
                this.SelectedItem = newItem;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Wraps a new MathDescription built from each description stored for this view type,
        /// hooking both item events before adding it.
        /// </summary>
        private void PopulateDescriptions()
        {
            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    foreach (MathDescription mathDescr in m_advancedMathManager.ChannelMathDescriptions)
                    {
                        MathDescriptionViewModelItem item = new MathDescriptionViewModelItem(new MathDescription(mathDescr), m_viewType);
                        item.LatestNamesRequested += new EventHandler(item_LatestNamesRequested);
                        item.IsDirtyChanged += item_IsDirtyChanged;
                        m_mathDescriptionItems.Add(item);
                    }
                    break;
                case BasicViewType.Events:
                    foreach (MathDescription mathDescr in m_advancedMathManager.EventMathDescriptions)
                    {
                        MathDescriptionViewModelItem item = new MathDescriptionViewModelItem(new MathDescription(mathDescr), m_viewType);
                        item.LatestNamesRequested += new EventHandler(item_LatestNamesRequested);
                        item.IsDirtyChanged += item_IsDirtyChanged;
                        m_mathDescriptionItems.Add(item);
                    }
                    break;
                case BasicViewType.Metrics:
                    foreach (MathDescription mathDescr in m_advancedMathManager.MetricMathDescriptions)
                    {
                        MathDescriptionViewModelItem item = new MathDescriptionViewModelItem(new MathDescription(mathDescr), m_viewType);
                        item.LatestNamesRequested += new EventHandler(item_LatestNamesRequested);
                        item.IsDirtyChanged += item_IsDirtyChanged;
                        m_mathDescriptionItems.Add(item);
                    }
                    break;
                // Throws for any view type outside the three handled.
                default:
                    throw new UnexpectedEnumValueException("Invalid view type");
            }
        }

        /// <summary>
        /// Exactly one selected item becomes SelectedItem and enables editing; zero or several
        /// clear SelectedItem and disable both controls.
        /// </summary>
        private void UpdateLibraryPropertyGrid()
        {
            if (m_selectedItems.Count == 1)
            {
                this.SelectedItem = m_selectedItems[0];
                IsTextBoxEnabled = true;
                IsFunctionsComboBoxEnabled = true;
            }
            else
            {
                this.SelectedItem = null;
                IsTextBoxEnabled = false;
                IsFunctionsComboBoxEnabled = false;
            }
        }

        private void UpdateCount()
        {
            Count = m_mathDescriptionItems.Count;
        }

        /// <summary>
        /// Answers an item's request by refilling its AllocatedNames with the names of every item
        /// in the list other than the sender. For example, with items A, B and C, a request from B
        /// yields A and C. Senders that are not items are ignored.
        /// </summary>
        private void item_LatestNamesRequested(object sender, EventArgs e)
        {
            MathDescriptionViewModelItem item = sender as MathDescriptionViewModelItem;
            if (item != null)
            {
                item.AllocatedNames.Clear();

                foreach (MathDescriptionViewModelItem i in m_mathDescriptionItems)
                {
                    if (item != i)
                    {
                        item.AllocatedNames.Add(i.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the item's event with this helper as sender and the original arguments.
        /// </summary>
        private void item_IsDirtyChanged(object sender, EventArgs e)
        {
            if (IsDirtyChanged != null)
            {
                IsDirtyChanged(this, e);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region member data

        /// <summary>
        /// Items under edit; the constructor's handler keeps Count equal to its size.
        /// </summary>
        private readonly ObservableCollection<MathDescriptionViewModelItem> m_mathDescriptionItems = new ObservableCollection<MathDescriptionViewModelItem>();
        /// <summary>
        /// The current multi-selection, filled from outside; each change to it runs
        /// UpdateLibraryPropertyGrid.
        /// </summary>
        private readonly ObservableCollection<MathDescriptionViewModelItem> m_selectedItems = new ObservableCollection<MathDescriptionViewModelItem>();
        private MathDescriptionViewModelItem m_selectedItem;
        private BasicViewType m_viewType;
        private bool m_isTextBoxEnabled;
        private bool m_isFunctionsComboBoxEnabled;
        private AdvancedMathManager m_advancedMathManager;
        private int m_count;
        #endregion //member data

    }
}
