using System.Runtime.CompilerServices;
using System.Windows.Media;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	/// <summary>
	/// What the chart shows of one axis: the chart's X axis (laps or regions) or a metric's Y axis.
	/// Null limits let the axis scale itself.
	/// </summary>
	public class AxisViewModel : NotifyPropertyChangedBase
	{
		public string Title
		{
			get { return m_title; }
			set { Set(ref m_title, value); }
		}

		/// <summary>Whether the axis labels its values (the X axis only does when every region has an identifier).</summary>
		public bool DisplayLabels
		{
			get { return m_displayLabels; }
			set { Set(ref m_displayLabels, value); }
		}

		public bool IsVisible
		{
			get { return m_isVisible; }
			set { Set(ref m_isVisible, value); }
		}

		public bool DisplayAxisTitle
		{
			get { return m_displayAxisTitle; }
			set { Set(ref m_displayAxisTitle, value); }
		}

		/// <summary>Whether only the ticks and labels at the minimum and maximum are shown (tiled charts).</summary>
		public bool DisplayMinMaxTicksOnly
		{
			get { return m_displayMinMaxTicksOnly; }
			set { Set(ref m_displayMinMaxTicksOnly, value); }
		}

		public SolidColorBrush Color
		{
			get { return m_color; }
			set { Set(ref m_color, value); }
		}

		/// <summary>The number format of the tick labels, e.g. "0.00".</summary>
		public string TickLabelFormat
		{
			get { return m_tickLabelFormat; }
			set { Set(ref m_tickLabelFormat, value); }
		}

		public double? Maximum
		{
			get { return m_maximum; }
			set { Set(ref m_maximum, value); }
		}

		public double? Minimum
		{
			get { return m_minimum; }
			set { Set(ref m_minimum, value); }
		}

		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (!Equals(field, value))
			{
				field = value;
				OnPropertyChanged(propertyName);
			}
		}

		private string m_title;
		private bool m_displayLabels;
		private bool m_isVisible = true;
		private bool m_displayAxisTitle = true;
		private bool m_displayMinMaxTicksOnly;
		private SolidColorBrush m_color;
		private string m_tickLabelFormat;
		private double? m_maximum;
		private double? m_minimum;
	}
}
