// Stand-in for the property grid of Syncfusion's WPF controls (Syncfusion.Windows.PropertyGrid):
// a list of the browsable properties of SelectedObject, one row each with its display name and an
// editor bound to the property. An [Editor(typeof(T), typeof(E))] on the object's class or on a
// property makes properties of type T edit with the BaseTypeEditor E; the others get a check
// box (bool), a drop-down (enum) or a text box. A handler of AutoGeneratingPropertyGridItem may
// rename, describe, make read-only or leave out a row; clicking into a row selects its property
// item; a value set through the grid raises ValueChanged.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Syncfusion.Windows.PropertyGrid
{
    public class PropertyGrid : ItemsControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).GenerateItems()));

        public static readonly DependencyProperty SelectedPropertyItemProperty = DependencyProperty.Register("SelectedPropertyItem", typeof(PropertyItem), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).SelectedPropertyItemChanged?.Invoke(d, e)));

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }

        public PropertyItem SelectedPropertyItem { get => (PropertyItem)GetValue(SelectedPropertyItemProperty); set => SetValue(SelectedPropertyItemProperty, value); }

        public PropertyExpandModes PropertyExpandMode { get; set; }

        public Visibility SearchBoxVisibility { get; set; }

        public Visibility ButtonPanelVisibility { get; set; }

        public Visibility DescriptionPanelVisibility { get; set; }

        public bool EnableGrouping { get; set; }

        public event PropertyChangedCallback SelectedPropertyItemChanged;

        /// <summary>Raised after a value was set through the grid.</summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        /// <summary>Makes the rows again from SelectedObject.</summary>
        public void RefreshPropertygrid()
        {
            GenerateItems();
        }

        /// <summary>Raised for each property before its row is made; a handler may rename it.</summary>
        public event EventHandler<AutoGeneratingPropertyGridItemEventArgs> AutoGeneratingPropertyGridItem;

        private void GenerateItems()
        {
            foreach (PropertyViewItem row in Items)
                row.Editor?.Detach(row);
            Items.Clear();

            var selectedObject = SelectedObject;
            if (selectedObject == null)
                return;
            var classEditors = selectedObject.GetType().GetCustomAttributes(typeof(EditorAttribute), true).Cast<EditorAttribute>().ToList();
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(selectedObject))
            {
                if (!descriptor.IsBrowsable)
                    continue;
                var item = new PropertyItem(selectedObject, descriptor) { DisplayName = descriptor.DisplayName, Description = descriptor.Description };
                var e = new AutoGeneratingPropertyGridItemEventArgs(descriptor.DisplayName) { OriginalSource = item, ReadOnly = descriptor.IsReadOnly, Description = descriptor.Description, Category = descriptor.Category };
                AutoGeneratingPropertyGridItem?.Invoke(this, e);
                if (e.Cancel)
                    continue;
                item.DisplayName = e.DisplayName;
                item.Description = e.Description;
                item.IsReadOnly = e.ReadOnly;
                item.ValueChanged += (sender, args) => ValueChanged?.Invoke(this, args);

                var row = new PropertyViewItem { PropertyItem = item };
                row.GotKeyboardFocus += (sender, args) => SelectedPropertyItem = item;
                var editorAttribute = descriptor.Attributes.OfType<EditorAttribute>().Concat(classEditors)
                    .FirstOrDefault(a => Type.GetType(a.EditorTypeName) == descriptor.PropertyType);
                var editorType = editorAttribute == null ? null : Type.GetType(editorAttribute.EditorBaseTypeName);
                if (editorType != null && typeof(BaseTypeEditor).IsAssignableFrom(editorType))
                {
                    row.Editor = (BaseTypeEditor)Activator.CreateInstance(editorType, true);
                    row.EditorElement = row.Editor.Create(descriptor);
                    row.Editor.Attach(row, item);
                }
                else
                    row.EditorElement = DefaultEditor(item, descriptor);
                Items.Add(row);
            }
        }

        private static FrameworkElement DefaultEditor(PropertyItem item, PropertyDescriptor descriptor)
        {
            var binding = new Binding("Value") { Source = item, Mode = item.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            FrameworkElement editor;
            if (descriptor.PropertyType == typeof(bool))
            {
                editor = new CheckBox();
                BindingOperations.SetBinding(editor, ToggleButton.IsCheckedProperty, binding);
            }
            else if (descriptor.PropertyType.IsEnum)
            {
                editor = new ComboBox { ItemsSource = Enum.GetValues(descriptor.PropertyType) };
                BindingOperations.SetBinding(editor, Selector.SelectedItemProperty, binding);
            }
            else
            {
                editor = new TextBox { IsReadOnly = item.IsReadOnly };
                BindingOperations.SetBinding(editor, TextBox.TextProperty, binding);
            }
            return editor;
        }
    }

    public class AutoGeneratingPropertyGridItemEventArgs : EventArgs
    {
        public AutoGeneratingPropertyGridItemEventArgs(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; set; }

        /// <summary>The property the row is made for (a PropertyItem).</summary>
        public object OriginalSource { get; internal set; }

        public bool Cancel { get; set; }

        public bool ReadOnly { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public PropertyExpandModes ExpandMode { get; set; }
    }

    public enum PropertyExpandModes
    {
        FlatMode,
        NestedMode
    }

    public enum NestedPropertyDisplayMode
    {
        Default,
        Hide,
        Expand
    }

    /// <summary>How the grid shows the properties of a property's own value.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class PropertyGridAttribute : Attribute
    {
        public NestedPropertyDisplayMode NestedPropertyDisplayMode { get; set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(PropertyItem property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public PropertyItem Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// <summary>The list of rows in the grid's template.</summary>
    public class PropertyView : ItemsControl
    {
    }

    /// <summary>
    /// One property of the grid's object; Value reads and writes it, and follows its changes.
    /// </summary>
    public class PropertyItem : INotifyPropertyChanged
    {
        private readonly object m_owner;
        private readonly PropertyDescriptor m_descriptor;

        internal PropertyItem(object owner, PropertyDescriptor descriptor)
        {
            m_owner = owner;
            m_descriptor = descriptor;
            descriptor.AddValueChanged(owner, (sender, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))));
        }

        public string DisplayName { get; set; }

        public string Name => m_descriptor.Name;

        public string Description { get; set; }

        public bool IsReadOnly { get; internal set; }

        public PropertyDescriptor PropertyDescriptor => m_descriptor;

        public object Value
        {
            get => m_descriptor.GetValue(m_owner);
            set
            {
                var oldValue = Value;
                m_descriptor.SetValue(m_owner, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(this, oldValue, value));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    /// <summary>
    /// The row of a property: its name beside its editor.
    /// </summary>
    public class PropertyViewItem : ContentControl
    {
        private readonly TextBlock m_name = new TextBlock { Width = 160, Margin = new Thickness(2) };
        private readonly DockPanel m_panel = new DockPanel();
        private FrameworkElement m_editorElement;

        public PropertyViewItem()
        {
            DockPanel.SetDock(m_name, Dock.Left);
            m_panel.Children.Add(m_name);
            Content = m_panel;
        }

        public PropertyItem PropertyItem { get; internal set; }

        internal BaseTypeEditor Editor { get; set; }

        internal object EditorElement
        {
            set
            {
                m_name.Text = PropertyItem.DisplayName;
                m_panel.Children.Remove(m_editorElement);
                m_editorElement = value as FrameworkElement;
                if (m_editorElement != null)
                    m_panel.Children.Add(m_editorElement);
            }
        }
    }

    /// <summary>
    /// An editor the grid uses for a type of property: Create makes its control, Attach binds it to
    /// the property and Detach lets it go.
    /// </summary>
    public abstract class BaseTypeEditor
    {
        public abstract void Attach(PropertyViewItem property, PropertyItem info);

        public abstract object Create(PropertyInfo PropertyInfo);

        public abstract object Create(PropertyDescriptor PropertyDescriptor);

        public abstract void Detach(PropertyViewItem property);
    }
}
