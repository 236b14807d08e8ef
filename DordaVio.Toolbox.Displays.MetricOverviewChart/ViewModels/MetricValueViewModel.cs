/*
 * Represents one plotted point of a metric. AxisValue is fixed at construction, Index is its
 * position in the chart series, Value is the raw figure and DisplayValue is that figure after the
 * owning metric's conversion. Each property raises change notification only when its value
 * actually differs.
 */
using System;
using System.ComponentModel;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	

	public class MetricValueViewModel : NotifyPropertyChangedBase, IIndexedDataPoint
	{
		public double AxisValue { get; }

		public int Index
		{
			get { return m_index; }
			set
			{
				if (value != m_index)
				{
					m_index = value;
					OnPropertyChanged(s_indexPropertyChangedEventArgs);
				}
			}
		}

		public double Value
		{
			get { return m_value; }
			set
			{
				if (value != m_value)
				{
					m_value = value;
					OnPropertyChanged(s_valuePropertyChangedEventArgs);
					UpdateDisplayValue();
				}
			}
		}

		public double DisplayValue
		{
			get { return m_displayValue; }
			private set
			{
				if (value != m_displayValue)
				{
					m_displayValue = value;
					OnPropertyChanged(s_displayValuePropertyChangedEventArgs);
				}
			}
		}

		internal void UpdateDisplayValue()
		{
			// Uses the raw value when there is no owning metric; setting Value calls this only
			// when the number changes, so a change in the metric's conversion needs an explicit
			// call.
			DisplayValue = m_metric?.GetDisplayValue(m_value) ?? m_value;
		}

		internal MetricValueViewModel(MetricViewModel metric, double axisValue, int index)
		{
			m_metric = metric;
			AxisValue = axisValue;
			// Goes through the setter; because m_index starts at 0, an initial index of 0 raises
			// no notification.
			Index = index;
		}

		private readonly MetricViewModel m_metric;

		private static readonly PropertyChangedEventArgs s_indexPropertyChangedEventArgs =
			new PropertyChangedEventArgs("Index");

		private static readonly PropertyChangedEventArgs s_valuePropertyChangedEventArgs =
			new PropertyChangedEventArgs("Value");

		private static readonly PropertyChangedEventArgs s_displayValuePropertyChangedEventArgs =
			new PropertyChangedEventArgs("DisplayValue");

		private int m_index;

		private double m_value;

		private double m_displayValue;
	}
}
