using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Qualefen.Infrastructure;

namespace Qualefen.UI.Controls
{
    /// <summary>
    /// A list box over a selectable collection. Selecting items in the list selects the range from
    /// the first to the last of them in the collection; items selected by the collection are
    /// selected in the list.
    /// </summary>
    public class SelectableCollectionListBox<T> : ListBox where T : class, ISelectable
    {
        public static readonly DependencyProperty SelectableCollectionProperty =
            DependencyProperty.Register(nameof(SelectableCollection), typeof(ISelectableCollection<T>), typeof(SelectableCollectionListBox<T>),
                new PropertyMetadata(OnSelectableCollectionChanged));

        private bool m_synchronizing;

        public SelectableCollectionListBox()
        {
            SelectionMode = SelectionMode.Extended;
        }

        public ISelectableCollection<T> SelectableCollection
        {
            get { return (ISelectableCollection<T>)GetValue(SelectableCollectionProperty); }
            set { SetValue(SelectableCollectionProperty, value); }
        }

        /// <summary>
        /// The containers of the items, null for items whose container is not generated yet.
        /// </summary>
        protected IEnumerable<ListBoxItem> ListBoxItems
            => Items.Cast<object>().Select(item => (ListBoxItem)ItemContainerGenerator.ContainerFromItem(item));

        /// <summary>
        /// The width inside the border and padding.
        /// </summary>
        protected double AvailableWidth
            => Math.Max(0, ActualWidth - BorderThickness.Left - BorderThickness.Right - Padding.Left - Padding.Right);

        private static void OnSelectableCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listBox = (SelectableCollectionListBox<T>)d;
            if (e.OldValue is ISelectableCollection<T> oldCollection && oldCollection.Items != null)
            {
                oldCollection.Items.CollectionChanged -= listBox.Items_CollectionChanged;
                listBox.Hook(oldCollection.Items, false);
            }
            var newCollection = (ISelectableCollection<T>)e.NewValue;
            listBox.ItemsSource = newCollection?.Items;
            if (newCollection?.Items != null)
            {
                newCollection.Items.CollectionChanged += listBox.Items_CollectionChanged;
                listBox.Hook(newCollection.Items, true);
            }
            listBox.SelectFromItems();
        }

        private void Hook(IEnumerable<T> items, bool hook)
        {
            foreach (T item in items)
            {
                item.IsSelectedChanged -= Item_IsSelectedChanged;
                if (hook)
                    item.IsSelectedChanged += Item_IsSelectedChanged;
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                Hook(e.OldItems.Cast<T>(), false);
            if (e.NewItems != null)
                Hook(e.NewItems.Cast<T>(), true);
            SelectFromItems();
        }

        private void Item_IsSelectedChanged(object sender, EventArgs e)
        {
            SelectFromItems();
            OnItemSelectedChanged();
        }

        /// <summary>
        /// Called when the collection selects or deselects an item.
        /// </summary>
        protected virtual void OnItemSelectedChanged()
        {
        }

        private void SelectFromItems()
        {
            m_synchronizing = true;
            try
            {
                SetSelectedItems(Items.Cast<T>().Where(item => item.IsSelected));
            }
            finally
            {
                m_synchronizing = false;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!m_synchronizing && SelectableCollection != null && SelectedItems.Count > 0)
            {
                var indexes = SelectedItems.Cast<T>().Select(item => Items.IndexOf(item)).ToList();
                SelectableCollection.SelectRange((T)Items[indexes.Min()], (T)Items[indexes.Max()]);
            }
        }
    }
}
