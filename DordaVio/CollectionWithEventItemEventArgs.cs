using System;

namespace DordaVio {
    /// <summary>
    /// Provides Index and Item information to event handlers for <see
    /// cref="CollectionWithEvents{TItem}"/>
    /// </summary>
    public class CollectionWithEventItemEventArgs<TItem> : EventArgs {
        private readonly int m_index;
        private readonly TItem m_item;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CollectionWithEventItemEventArgs{TItem}"/> class.
        /// </summary>
        /// <param name="index">The zero-based index of the item in the
        /// collection.</param>
        /// <param name="item">The item.</param>
        public CollectionWithEventItemEventArgs(int index, TItem item) {
            // A negative index is rejected so handlers can always use Index as a valid position at
            // the time of the change.
            if (index < 0) {
                throw new ArgumentException("index cannot be negative", "index");
            }

            m_index = index;
            m_item = item;
        }

        /// <summary>
        /// Gets the zero-based index in the collection of the item.
        /// </summary>
        /// <value>The zero based index in the collection of the item.</value>
        public int Index {
            get { return m_index; }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>The item.</value>
        public TItem Item {
            get { return m_item; }
        }
    }
}
