using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DordaVio {
    /// <summary>
    /// Provides a class that represents a collection with change events.
    /// </summary>
    public class CollectionWithEvents<TItem> : System.Collections.ObjectModel.Collection<TItem> {
        /// <summary>
        /// The same List instance the base class wraps as Items, kept typed so subclasses can use
        /// List-only members such as AddRange.
        /// </summary>
        private readonly List<TItem> m_list;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionWithEvents{T}"/> class.
        /// </summary>
        public CollectionWithEvents() : base(new List<TItem>()) {
            // The cast cannot fail because the base was just given a List<TItem>.
            m_list = (List<TItem>)Items;
        }

        /// <summary>
        /// Items are copied into a new list, so later changes to source are not seen here. Adding
        /// them this way raises no Inserted events.
        /// </summary>
        public CollectionWithEvents(IList<TItem> source) : base(new List<TItem>()) {
            if (source == null) {
                throw new System.ArgumentNullException("source");
            }

            m_list = (List<TItem>)Items;
            m_list.AddRange(source);
        }

        protected List<TItem> List => m_list;

        #region Cleared

        /// <summary>
        /// Occurs when the collection is cleared.
        /// </summary>
        public event EventHandler Cleared;

        /// <summary>
        /// Cleared fires after the list is already empty, and no Removed event is raised for each
        /// item.
        /// </summary>
        protected override void ClearItems() {
            base.ClearItems();

            OnCleared();
        }

        /// <summary>
        /// Called when the collection is cleared.
        /// </summary>
        protected virtual void OnCleared() {
            if (Cleared != null) {
                Cleared(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Inserted

        /// <summary>
        /// Occurs when an item is inserted into the collection.
        /// </summary>
        public event CollectionWithEventItemEventHandler<TItem> Inserted;

        /// <summary>
        /// Handlers run after the insert, so the item is already at index when they look.
        /// </summary>
        protected override void InsertItem(int index, TItem item) {
            base.InsertItem(index, item);

            OnInserted(index, item);
        }

        /// <summary>
        /// Called when an item is inserted into the collection.
        /// </summary>
        /// <param name="index">The zero-based index at which
        /// <paramref name="item"/> is inserted.</param>
        /// <param name="item">The item.</param>
        protected virtual void OnInserted(int index, TItem item) {
            if (Inserted != null) {
                Inserted(this, new CollectionWithEventItemEventArgs<TItem>(index, item));
            }
        }

        #endregion

        #region Removed

        /// <summary>
        /// Occurs when an item is removed from the collection.
        /// </summary>
        public event CollectionWithEventItemEventHandler<TItem> Removed;

        protected override void RemoveItem(int index) {
            // The item is read before removal because its slot no longer holds it afterwards. An
            // out-of-range index throws here before any change is made.
            TItem item = Items[index];

            base.RemoveItem(index);

            OnRemoved(index, item);
        }

        /// <summary>
        /// Called when an item is removed from the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the item removed.</param>
        /// <param name="item">The item.</param>
        protected virtual void OnRemoved(int index, TItem item) {
            if (Removed != null) {
                Removed(this, new CollectionWithEventItemEventArgs<TItem>(index, item));
            }
        }

        #endregion

        #region Set

        /// <summary>
        /// Occurs when an item is set for a particular index.
        /// </summary>
        public event CollectionWithEventItemEventHandler<TItem> Set;

        /// <summary>
        /// Set reports only the new item; the replaced value is not passed to handlers.
        /// </summary>
        protected override void SetItem(int index, TItem item) {
            base.SetItem(index, item);

            OnSet(index, item);
        }

        /// <summary>
        /// Called when an item is set for a particular index.
        /// </summary>
        /// <param name="index">The zero-based index of the item set.</param>
        /// <param name="item">The item.</param>
        protected virtual void OnSet(int index, TItem item) {
            if (Set != null) {
                Set(this, new CollectionWithEventItemEventArgs<TItem>(index, item));
            }
        }

        #endregion
    }
}
