// Stand-in for SfTreeView of Syncfusion's WPF controls (Syncfusion.UI.Xaml.TreeView): a WPF TreeView
// over ItemsSource whose children are read from the property ChildPropertyName names. Each item is a
// TreeViewNode (content, parent, level); SelectedItem follows the selection both ways. A click raises
// ItemTapped, a double click ItemDoubleTapped, a right click ItemContextMenuOpening with
// ItemContextMenu. F2 on the selected item (when AllowEditing) shows EditTemplate; Enter or leaving
// the editor raises ItemEndEdit and then commits the editor's bindings, Escape cancels.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.UI.Xaml.TreeView.Engine;

namespace Syncfusion.UI.Xaml.TreeView.Engine
{
    /// <summary>An item of the tree: its data, its parent node and its depth (0 at the roots).</summary>
    public class TreeViewNode
    {
        public TreeViewNode(object content, TreeViewNode parentNode)
        {
            Content = content;
            ParentNode = parentNode;
            Level = parentNode == null ? 0 : parentNode.Level + 1;
        }

        public object Content { get; }
        public TreeViewNode ParentNode { get; }
        public int Level { get; }
    }
}

namespace Syncfusion.UI.Xaml.TreeView
{
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(TreeViewNode node) { Node = node; }
        public TreeViewNode Node { get; }
    }

    public class ItemDoubleTappedEventArgs : EventArgs
    {
        public ItemDoubleTappedEventArgs(TreeViewNode node) { Node = node; }
        public TreeViewNode Node { get; }
    }

    public class TreeViewItemContextMenuInfo
    {
        public TreeViewItemContextMenuInfo(TreeViewNode node) { Node = node; }
        public TreeViewNode Node { get; }
    }

    public class ItemContextMenuOpeningEventArgs : EventArgs
    {
        public ItemContextMenuOpeningEventArgs(TreeViewItemContextMenuInfo menuInfo, ContextMenu contextMenu)
        {
            MenuInfo = menuInfo;
            ContextMenu = contextMenu;
        }

        public TreeViewItemContextMenuInfo MenuInfo { get; }
        public ContextMenu ContextMenu { get; }
    }

    public class TreeViewItemEditEventArgs : EventArgs
    {
        public TreeViewItemEditEventArgs(TreeViewNode node) { Node = node; }
        public TreeViewNode Node { get; }
    }

    public class TreeViewItemEndEditEventArgs : TreeViewItemEditEventArgs
    {
        public TreeViewItemEndEditEventArgs(TreeViewNode node) : base(node) { }
    }

    public class SfTreeView : System.Windows.Controls.TreeView
    {
        public static readonly DependencyProperty ChildPropertyNameProperty = DependencyProperty.Register("ChildPropertyName", typeof(string), typeof(SfTreeView));
        public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof(DataTemplate), typeof(SfTreeView));
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(bool), typeof(SfTreeView));
        public static readonly DependencyProperty ItemContextMenuProperty = DependencyProperty.Register("ItemContextMenu", typeof(ContextMenu), typeof(SfTreeView));

        public string ChildPropertyName { get => (string)GetValue(ChildPropertyNameProperty); set => SetValue(ChildPropertyNameProperty, value); }
        public DataTemplate EditTemplate { get => (DataTemplate)GetValue(EditTemplateProperty); set => SetValue(EditTemplateProperty, value); }
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public ContextMenu ItemContextMenu { get => (ContextMenu)GetValue(ItemContextMenuProperty); set => SetValue(ItemContextMenuProperty, value); }

        /// <summary>The selected item, two-way: selecting in the tree sets it, and setting it selects its shown item.</summary>
        public new static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(SfTreeView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfTreeView)d).Select(e.NewValue)));

        public new object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            SetCurrentValue(SelectedItemProperty, e.NewValue);
        }

        private void Select(object item)
        {
            if (item != null && !Equals(base.SelectedItem, item) && FindContainer(ItemContainerGenerator, item) is TreeViewItem container)
                container.IsSelected = true;
        }

        private static TreeViewItem FindContainer(ItemContainerGenerator generator, object item)
        {
            if (generator.ContainerFromItem(item) is TreeViewItem found)
                return found;
            foreach (object child in generator.Items)
            {
                if (generator.ContainerFromItem(child) is TreeViewItem container && FindContainer(container.ItemContainerGenerator, item) is TreeViewItem inner)
                    return inner;
            }
            return null;
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemDoubleTappedEventArgs> ItemDoubleTapped;
        public event EventHandler<ItemContextMenuOpeningEventArgs> ItemContextMenuOpening;
        public event EventHandler<TreeViewItemEndEditEventArgs> ItemEndEdit;

        protected override DependencyObject GetContainerForItemOverride() => new Item(this, null);

        protected override bool IsItemItsOwnContainerOverride(object item) => item is Item;

        private void OnItemClicked(Item item, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                ItemDoubleTapped?.Invoke(this, new ItemDoubleTappedEventArgs(item.Node));
            else if (e.ChangedButton == MouseButton.Left)
                ItemTapped?.Invoke(this, new ItemTappedEventArgs(item.Node));
            else if (e.ChangedButton == MouseButton.Right && ItemContextMenu != null)
            {
                item.IsSelected = true;
                var args = new ItemContextMenuOpeningEventArgs(new TreeViewItemContextMenuInfo(item.Node), ItemContextMenu);
                ItemContextMenuOpening?.Invoke(this, args);
                ItemContextMenu.PlacementTarget = item;
                ItemContextMenu.DataContext = DataContext;
                ItemContextMenu.IsOpen = true;
            }
            e.Handled = true;
        }

        private void OnEndEdit(Item item, ContentPresenter editor, bool commit)
        {
            if (commit)
            {
                ItemEndEdit?.Invoke(this, new TreeViewItemEndEditEventArgs(item.Node));
                foreach (var expression in BindingOperations.GetSourceUpdatingBindings(editor))
                    expression.UpdateSource();
            }
            item.HeaderTemplate = ItemTemplate;
            Focus();
        }

        /// <summary>The container of one node: children come from ChildPropertyName.</summary>
        private sealed class Item : TreeViewItem
        {
            private readonly SfTreeView m_tree;
            private readonly TreeViewNode m_parent;

            public Item(SfTreeView tree, TreeViewNode parent)
            {
                m_tree = tree;
                m_parent = parent;
            }

            public TreeViewNode Node { get; private set; }

            protected override DependencyObject GetContainerForItemOverride() => new Item(m_tree, Node);

            protected override bool IsItemItsOwnContainerOverride(object item) => item is Item;

            protected override void OnHeaderChanged(object oldHeader, object newHeader)
            {
                base.OnHeaderChanged(oldHeader, newHeader);
                Node = new TreeViewNode(newHeader, m_parent);
                HeaderTemplate = m_tree.ItemTemplate;
                var children = newHeader == null || string.IsNullOrEmpty(m_tree.ChildPropertyName) ? null
                    : newHeader.GetType().GetProperty(m_tree.ChildPropertyName)?.GetValue(newHeader, null) as IEnumerable;
                ItemsSource = children;
            }

            protected override void OnMouseDown(MouseButtonEventArgs e)
            {
                base.OnMouseDown(e);
                if (!e.Handled)
                {
                    IsSelected = true;
                    m_tree.OnItemClicked(this, e);
                }
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.Key == Key.F2 && IsSelected && m_tree.AllowEditing && m_tree.EditTemplate != null)
                {
                    HeaderTemplate = m_tree.EditTemplate;
                    Dispatcher.BeginInvoke(new Action(() => (FindEditor(this) as UIElement)?.Focus()), System.Windows.Threading.DispatcherPriority.Loaded);
                    e.Handled = true;
                }
                else if ((e.Key == Key.Enter || e.Key == Key.Escape) && HeaderTemplate == m_tree.EditTemplate && m_tree.EditTemplate != null)
                {
                    m_tree.OnEndEdit(this, FindPresenter(), e.Key == Key.Enter);
                    e.Handled = true;
                }
                else
                    base.OnKeyDown(e);
            }

            protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
            {
                base.OnLostKeyboardFocus(e);
                if (HeaderTemplate == m_tree.EditTemplate && m_tree.EditTemplate != null && !IsKeyboardFocusWithin)
                    m_tree.OnEndEdit(this, FindPresenter(), true);
            }

            private ContentPresenter FindPresenter() => GetTemplateChild("PART_Header") as ContentPresenter;

            private static IInputElement FindEditor(DependencyObject parent)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is TextBox textBox)
                        return textBox;
                    if (!(child is ItemsPresenter) && FindEditor(child) is IInputElement found)
                        return found;
                }
                return null;
            }
        }
    }
}
