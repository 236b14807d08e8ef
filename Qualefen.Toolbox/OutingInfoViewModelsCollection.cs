using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Qualefen.Toolbox.ViewModels;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Collection of outings
    /// </summary>
    [Serializable]
    public class OutingInfoViewModelsCollection : ObservableCollection<OutingInfoViewModel>, IDisposable
    {
        #region Dispose

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            // Disposal only detaches item handlers; the items stay in the collection.
            Dispose(true);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="isDisposing"> Is disposing </param>
        protected void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeAll();
            }
        }

        #region Base class overrides

        /// <summary>
        /// Insert item
        /// </summary>
        /// <param name="index"> Index </param>
        /// <param name="item"> Item </param>
        protected override void InsertItem(int index, OutingInfoViewModel item)
        {
            // Subscribing on insert pairs with the unsubscribe in RemoveItem and ClearItems, so
            // each item in the list holds exactly one handler.
            item.PropertyChanged += ItemOnPropertyChanged;
            base.InsertItem(index,item);
        }

        /// <summary>
        /// Remove item
        /// </summary>
        /// <param name="index"> Index </param>
        protected override void RemoveItem(int index)
        {
            OutingInfoViewModel outingInfoViewModel = Items[index];
            outingInfoViewModel.PropertyChanged -= ItemOnPropertyChanged;

            base.RemoveItem(index);
        }

        /// <summary>
        /// Set item
        /// </summary>
        /// <param name="index"> Index </param>
        /// <param name="item"> Item </param>
        protected override void SetItem(int index, OutingInfoViewModel item)
        {
            Items[index].PropertyChanged -= ItemOnPropertyChanged;
            item.PropertyChanged += ItemOnPropertyChanged;
            base.SetItem(index, item);
        }

        /// <summary>
        /// Clear items
        /// </summary>
        protected override void ClearItems()
        {
            // Handlers are detached before the base clears the list, because Items is empty
            // afterwards and the items could no longer be reached.
            UnsubscribeAll();

            base.ClearItems();
        }

        #endregion Base class overrides

        private void UnsubscribeAll()
        {
            if (Items != null)
            {
                foreach (OutingInfoViewModel outingInfoViewModel in Items)
                {
                    outingInfoViewModel.PropertyChanged -= ItemOnPropertyChanged;
                }
            }
        }

        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Any property change on an item is reported as a Replace of that item with itself, so
            // bound views refresh the row without a real add or removal.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Replace,
                sender,
                sender));
        }

        #endregion Dispose
    }
}
