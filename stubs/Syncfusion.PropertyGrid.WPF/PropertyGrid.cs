// Stand-in for the property grid of Syncfusion's WPF controls (Syncfusion.Windows.PropertyGrid):
// a list of the browsable properties of SelectedObject, one row each with its display name and an
// editor bound to the property. An [Editor(typeof(T), typeof(E))] on the object's class or on a
// property makes properties of type T edit with the BaseTypeEditor E; the others get a check
// box (bool), a drop-down (enum) or a text box.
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

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }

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
                var e = new AutoGeneratingPropertyGridItemEventArgs(descriptor.DisplayName);
                AutoGeneratingPropertyGridItem?.Invoke(this, e);

                var item = new PropertyItem(selectedObject, descriptor) { DisplayName = e.DisplayName };
                var row = new PropertyViewItem { PropertyItem = item };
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
            var binding = new Binding("Value") { Source = item, Mode = descriptor.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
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
                editor = new TextBox { IsReadOnly = descriptor.IsReadOnly };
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

        public object Value
        {
            get => m_descriptor.GetValue(m_owner);
            set
            {
                m_descriptor.SetValue(m_owner, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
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
