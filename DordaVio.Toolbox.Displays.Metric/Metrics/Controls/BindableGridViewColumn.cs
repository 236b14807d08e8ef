/*
 * A GridView column that carries an arbitrary object in a Binding dependency property, settable
 * through the constructor or later, so the value itself can take part in WPF binding and styling.
 */
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    public class BindableGridViewColumn : GridViewColumn
    {
		public BindableGridViewColumn()
		{
		}

		public BindableGridViewColumn(object binding)
		{
			this.Binding = binding;
		}

		public object Binding
		{
			get => GetValue(BindingProperty);
			set => SetValue(BindingProperty, value);
		}

		public static readonly DependencyProperty BindingProperty = DependencyProperty.Register("Binding", typeof(object), typeof(BindableGridViewColumn), new FrameworkPropertyMetadata());

	}
}
