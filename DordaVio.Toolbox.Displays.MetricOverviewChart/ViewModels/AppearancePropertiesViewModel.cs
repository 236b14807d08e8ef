/*
 * Gives the property grid an editable copy of the chart's appearance, read from the control in the
 * constructor. Every setter goes through Set, which stores the value and sets IsDirty on the
 * shared PropertiesViewModel only when the value differs. Font converts between the four WPF font
 * fields and a System.Drawing.Font, so one font dialog edits them together. Nothing here writes
 * back to the control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;
using DordaVio.Toolbox.Displays.MetricOverviewChart.SyncfusionCustomEditors;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	/// <summary>
	/// Colours and font of the chart, copied from the control at construction. A colour is null
	/// while the control follows the theme; the font is edited through the font dialog (Font).
	/// Edits only change this copy and mark the owner dirty.
	/// </summary>
	[Editor(typeof(Color?), typeof(ColorPickerEditor))]
	internal class AppearancePropertiesViewModel
	{
		internal AppearancePropertiesViewModel(MetricOverviewChartControl chartControl, PropertiesViewModel propertiesViewModel)
		{
			// A colour is taken only when the control marks it overridden and the brush is a
			// SolidColorBrush; any other brush also gives null.
			m_backgroundColor = chartControl.IsBackgroundOveridden ? (chartControl.Background as SolidColorBrush)?.Color : null;
			m_foregroundColor = chartControl.IsForegroundOveridden ? (chartControl.Foreground as SolidColorBrush)?.Color : null;
			m_gridColor = chartControl.IsBorderOveridden ? (chartControl.BorderBrush as SolidColorBrush)?.Color : null;
			m_fontFamily = chartControl.FontFamily;
			m_fontSize = chartControl.FontSize;
			m_fontWeight = chartControl.FontWeight;
			m_fontStyle = chartControl.FontStyle;
			m_propertiesViewModel = propertiesViewModel;
		}

		[DisplayName("Background colour")]
		public Color? BackgroundColor
		{
			get { return m_backgroundColor; }
			set { Set(ref m_backgroundColor, value); }
		}

		[DisplayName("Text colour")]
		public Color? ForegroundColor
		{
			get { return m_foregroundColor; }
			set { Set(ref m_foregroundColor, value); }
		}

		[DisplayName("Grid colour")]
		public Color? GridColor
		{
			get { return m_gridColor; }
			set { Set(ref m_gridColor, value); }
		}

		[Browsable(false)]
		public FontFamily FontFamily
		{
			get { return m_fontFamily; }
			set { Set(ref m_fontFamily, value); }
		}

		[Browsable(false)]
		public double FontSize
		{
			get { return m_fontSize; }
			set { Set(ref m_fontSize, value); }
		}

		[Browsable(false)]
		public FontWeight FontWeight
		{
			get { return m_fontWeight; }
			set { Set(ref m_fontWeight, value); }
		}

		[Browsable(false)]
		public FontStyle FontStyle
		{
			get { return m_fontStyle; }
			set { Set(ref m_fontStyle, value); }
		}

		/// <summary>
		/// The font as the Windows Forms font dialog takes it: WPF sizes are in 1/96 inch, the
		/// dialog's in points (1/72 inch), so 16 becomes 12 points.
		/// </summary>
		[Browsable(false)]
		public System.Drawing.Font Font
		{
			get
			{
				var style = System.Drawing.FontStyle.Regular;
				// Weights from Bold upward map to Bold, so SemiBold stays regular and ExtraBold
				// becomes Bold.
				if (FontWeight >= FontWeights.Bold)
				{
					style |= System.Drawing.FontStyle.Bold;
				}
				// Any style other than Normal, Oblique included, becomes Italic.
				if (FontStyle != FontStyles.Normal)
				{
					style |= System.Drawing.FontStyle.Italic;
				}
				// FontSize 16 times 0.75 gives a 12 point font.
				return new System.Drawing.Font(FontFamily.Source, (float)(FontSize * s_pointsPerPixel), style, System.Drawing.GraphicsUnit.Point);
			}
			set
			{
				// Only the family name, size, bold and italic are read back from the dialog;
				// underline and strikeout are dropped.
				FontFamily = new FontFamily(value.FontFamily.Name);
				// Rounded to one decimal: 11 points gives 14.666…, stored as 14.7, which reads
				// back as 11.025 points.
				FontSize = Math.Round(value.SizeInPoints / s_pointsPerPixel, 1);
				FontWeight = value.Bold ? FontWeights.Bold : FontWeights.Normal;
				FontStyle = value.Italic ? FontStyles.Italic : FontStyles.Normal;
			}
		}

		private void Set<T>(ref T field, T value)
		{
			// Object.Equals handles null and boxed values, so a colour going from a value to null
			// counts as a change, while setting null again does not.
			if (!Equals(field, value))
			{
				field = value;
				m_propertiesViewModel.IsDirty = true;
			}
		}

		/// <summary>
		/// 0.75 points per WPF unit, used in both directions of the Font conversion.
		/// </summary>
		private const double s_pointsPerPixel = 72.0 / 96.0;

		private readonly PropertiesViewModel m_propertiesViewModel;
		private Color? m_backgroundColor;
		private Color? m_foregroundColor;
		private Color? m_gridColor;
		private FontFamily m_fontFamily;
		private double m_fontSize;
		private FontWeight m_fontWeight;
		private FontStyle m_fontStyle;
	}
}
