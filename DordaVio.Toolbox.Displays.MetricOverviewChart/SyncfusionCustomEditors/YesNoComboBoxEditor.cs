using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.SyncfusionCustomEditors
{
	/// <summary>
	/// Property grid editor showing a bool as a Yes/No drop-down, bound two way to the property
	/// value.
	/// </summary>
	internal class YesNoComboBoxEditor : BaseTypeEditor
	{
		#region Private Fields

		private static readonly KeyValuePair<string, bool>[] s_choices =
		{
			new KeyValuePair<string, bool>("Yes", true),
			new KeyValuePair<string, bool>("No", false)
		};

		private ComboBox m_comboBox;

		#endregion Private Fields

		#region Public Methods

		/// <summary>
		/// Relies on Create having run first, because it binds the combo box created there.
		/// </summary>
		public override void Attach(PropertyViewItem property, PropertyItem info)
		{
			Binding binding = new Binding("Value") { Mode = BindingMode.TwoWay, Source = info, ValidatesOnExceptions = true, ValidatesOnDataErrors = true };

			BindingOperations.SetBinding(this.m_comboBox, Selector.SelectedValueProperty, binding);
		}

		public override object Create(PropertyInfo PropertyInfo)
		{
			return this.CreateComboBox();
		}

		public override object Create(PropertyDescriptor PropertyDescriptor)
		{
			return this.CreateComboBox();
		}

		public override void Detach(PropertyViewItem property)
		{
			if (this.m_comboBox != null)
			{
				BindingOperations.ClearAllBindings(this.m_comboBox);
			}
		}

		#endregion Public Methods

		#region Private Methods

		private ComboBox CreateComboBox()
		{
			this.m_comboBox = new ComboBox { ItemsSource = s_choices, DisplayMemberPath = "Key", SelectedValuePath = "Value" };
			return this.m_comboBox;
		}

		#endregion Private Methods
	}
}
