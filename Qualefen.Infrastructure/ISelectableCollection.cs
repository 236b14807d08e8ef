using System.Collections.ObjectModel;

namespace Qualefen.Infrastructure
{
    /// <summary>
    /// A collection whose items are selected as one contiguous range.
    /// </summary>
    public interface ISelectableCollection<T>
    {
        ObservableCollection<T> Items { get; }

        /// <summary>
        /// Selects the items from one item to another, both included.
        /// </summary>
        void SelectRange(T from, T to);

        /// <summary>
        /// Restores the selection the collection starts with.
        /// </summary>
        void SelectDefault();
    }
}
