using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.SyncfusionCustomEditors
{
	/// <summary>
	/// Drop-down of the named colours, with "Default" first for no colour (null), whose choice is
	/// <see cref="SelectedColor"/>. Disposing it lets go of its bindings.
	/// </summary>
	internal class ColorPicker : ComboBox, IDisposable
	{
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

		/// <summary>
		/// "Default" (null), then one entry per static property of Colors, e.g. ("Red", Colors.Red).
		/// </summary>
		private static readonly List<KeyValuePair<string, Color?>> s_colours =
			new[] { new KeyValuePair<string, Color?>("Default", null) }
			.Concat(typeof(Colors).GetRuntimeProperties().Select(p => new KeyValuePair<string, Color?>(p.Name, (Color)p.GetValue(null))))
			.ToList();

		public ColorPicker()
		{
			ItemsSource = s_colours;
			DisplayMemberPath = "Key";
			SelectedIndex = 0;
		}

		public Color? SelectedColor
		{
			get { return (Color?)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		public void Dispose()
		{
			BindingOperations.ClearAllBindings(this);
		}

		/// <summary>
		/// A colour that is not a named one selects nothing.
		/// </summary>
		private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var colorPicker = (ColorPicker)d;
			colorPicker.SelectedIndex = s_colours.FindIndex(c => c.Value == (Color?)e.NewValue);
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			if (SelectedIndex >= 0)
			{
				SelectedColor = s_colours[SelectedIndex].Value;
			}
		}
	}
}
