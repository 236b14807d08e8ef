/*
 * Backs the chart properties dialog. It copies the control's current settings into four section
 * view models plus its own series style and stroke thickness, then writes them back to the control
 * on Apply or OK. Each editing setter marks the dialog dirty, which enables ApplyCommand, and
 * ApplyProperties clears the flag. OK applies only when dirty and then raises RequestClose, while
 * Cancel raises RequestClose without applying. A fixed five-point PreviewData set and a
 * PreviewSeries holding this instance provide a sample series in the current style.
 */
using System.Windows.Interop;
using System.Windows.Media;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using System.Resources;
using Qualefen.UI;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	internal class PropertiesViewModel : NotifyPropertyChangedBase
	{
		#region Private Fields

		private Boolean m_isDirty;

		private MetricOverviewChartControl m_chartControl;

		private SeriesStyle m_seriesStyle;

		private static readonly PropertyChangedEventArgs s_seriesStylePropertyChangedEventArgs = new PropertyChangedEventArgs("SeriesStyle");

		public bool m_enableThicknessEditing;

		public double m_seriesStrokeThickness;

		private static readonly PropertyChangedEventArgs s_enableThicknessEditingPropertyChangedEventArgs = new PropertyChangedEventArgs("EnableThicknessEditing");

		private static readonly PropertyChangedEventArgs s_seriesStrokeThicknessPropertyChangedEventArgs = new PropertyChangedEventArgs("SeriesStrokeThickness");

		#endregion Private Fields

		#region Internal Constructors

		internal PropertiesViewModel(MetricOverviewChartControl chartControl)
		{
			this.m_chartControl = chartControl;

			this.OKCommand = new SimpleCommand(this.OnOK);
			// ApplyCommand is executable only while IsApplyEnabled, meaning IsDirty, returns true.
			this.ApplyCommand = new SimpleCommand(this.OnApply, this.IsApplyEnabled);
			this.CancelCommand = new SimpleCommand(this.OnCancel);
			this.OpenFontsCommand = new SimpleCommand(this.OnOpenFonts);

			// These five fixed points are only sample data for the style preview and are never
			// written to the control.
			this.PreviewData.Add(new PreviewDataPointViewModel() { X = 1, Y = 2 });
			this.PreviewData.Add(new PreviewDataPointViewModel() { X = 3, Y = 8 });
			this.PreviewData.Add(new PreviewDataPointViewModel() { X = 5, Y = 4 });
			this.PreviewData.Add(new PreviewDataPointViewModel() { X = 7, Y = 18 });
			this.PreviewData.Add(new PreviewDataPointViewModel() { X = 9, Y = 6 });

			this.LayoutPropertiesViewModel = new LayoutPropertiesViewModel(this.m_chartControl, this);
			this.FilteringPropertiesViewModel = new FilteringPropertiesViewModel(this.m_chartControl, this);
			this.ViewPropertiesViewModel = new ViewPropertiesViewModel(this.m_chartControl, this);
			this.AppearancePropertiesViewModel = new AppearancePropertiesViewModel(this.m_chartControl, this);

			// This call and the next two assignments go through the setters, each of which sets
			// IsDirty when its value changes.
			this.EnableThicknessEditing = true;

			this.SeriesStyle = this.m_chartControl.SeriesStyle;
			this.SeriesStrokeThickness = this.m_chartControl.SeriesStrokeThickness;

			// The preview series source is this object itself, so the preview follows the edited
			// style and thickness.
			this.PreviewSeries.Add(this);
		}

		#endregion Internal Constructors

		#region Internal Events

		public event EventHandler RequestClose;

		#endregion Internal Events

		#region Internal Properties

		public LayoutPropertiesViewModel LayoutPropertiesViewModel { get; }

		public FilteringPropertiesViewModel FilteringPropertiesViewModel { get; }

		public ViewPropertiesViewModel ViewPropertiesViewModel { get; }

		public AppearancePropertiesViewModel AppearancePropertiesViewModel { get; }

		public ObservableCollection<PreviewDataPointViewModel> PreviewData { get; } = new ObservableCollection<PreviewDataPointViewModel>();

		public ObservableCollection<PropertiesViewModel> PreviewSeries { get; } = new ObservableCollection<PropertiesViewModel>();

		public SimpleCommand OKCommand { get; }

		public SimpleCommand ApplyCommand { get; }

		public SimpleCommand CancelCommand { get; }

		public SimpleCommand OpenFontsCommand { get; }

		/// <summary>
		/// No PropertyChanged event is raised here. The setter only tells ApplyCommand to re-query
		/// its can-execute state.
		/// </summary>
		public Boolean IsDirty
		{
			get
			{
					return this.m_isDirty;
			}

			set
			{
				if (value != this.m_isDirty)
				{
					this.m_isDirty = value;
					this.ApplyCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public SeriesStyle SeriesStyle
		{
			get
			{
					return this.m_seriesStyle;
			}

			set
			{
				if (value != this.m_seriesStyle)
				{
					this.m_seriesStyle = value;
					this.OnPropertyChanged(PropertiesViewModel.s_seriesStylePropertyChangedEventArgs);
					// Bars disable thickness editing; every other style enables it.
					this.EnableThicknessEditing = this.SeriesStyle != SeriesStyle.Bars;
					this.IsDirty = true;
				}
			}
		}

		public Boolean EnableThicknessEditing
		{
			get
			{

					return this.m_enableThicknessEditing;
			}

			private set
			{
				if (value != this.m_enableThicknessEditing)
				{
					this.m_enableThicknessEditing = value;
					this.OnPropertyChanged(PropertiesViewModel.s_enableThicknessEditingPropertyChangedEventArgs);

					this.IsDirty = true;
				}
			}
		}

		public Double SeriesStrokeThickness
		{
			get
			{
					return this.m_seriesStrokeThickness;
			}

			set
			{
				if (value != this.m_seriesStrokeThickness)
				{
					this.m_seriesStrokeThickness = value;
					this.OnPropertyChanged(PropertiesViewModel.s_seriesStrokeThicknessPropertyChangedEventArgs);
					this.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// OnOpenFonts shows the font dialog only when this is set, and uses it as the dialog's
		/// owner.
		/// </summary>
		public Window Parent { get; set; }

		#endregion Internal Properties

		#region Private Methods

		private Boolean IsApplyEnabled()
		{
			return this.m_isDirty;
		}

		private void OnOK()
		{
			// CanExecute reflects IsDirty, so OK skips applying when nothing changed but still
			// closes.
			if(this.ApplyCommand.CanExecute(null)==true)
			{
				this.ApplyProperties();
			}

			this.RequestClose?.Invoke(this, EventArgs.Empty);
		}

		private void OnApply()
		{
			this.ApplyProperties();
		}

		/// <summary>
		/// Copies every edited setting to the control and then clears IsDirty. For each color, a
		/// null value makes the control follow the theme resource again and clears its override
		/// flag, while a set value installs a fixed brush and sets the flag.
		/// </summary>
		private void ApplyProperties()
		{
			this.m_chartControl.ShowGrid = this.LayoutPropertiesViewModel.ShowGrid;
			this.m_chartControl.ShowCursorValues = this.LayoutPropertiesViewModel.ShowCursorValues;
			this.m_chartControl.AutoSizeCursorRegion = this.LayoutPropertiesViewModel.AutoSizeCursorRegion;
			
			this.m_chartControl.SeriesStyle = this.SeriesStyle;
			this.m_chartControl.SeriesStrokeThickness = this.SeriesStrokeThickness;
			
			this.m_chartControl.ShowOutOfRangeData = this.FilteringPropertiesViewModel.ShowOutOfRangeData;
			this.m_chartControl.IncludeSlowLaps = this.FilteringPropertiesViewModel.IncludeSlowLaps;
			
			this.m_chartControl.LayoutMode = this.ViewPropertiesViewModel.LayoutMode;
			
			{
				Color? color = this.AppearancePropertiesViewModel.BackgroundColor;

				if (color.HasValue == false)
				{
					// SetResourceReference makes the property track the resource dynamically, so
					// it follows later theme changes.
					this.m_chartControl.SetResourceReference(Control.BackgroundProperty, "ThemeBackgroundBrush");
					this.m_chartControl.IsBackgroundOveridden = false;
				}
				else
				{
					this.m_chartControl.Background = new SolidColorBrush(color.Value);
					this.m_chartControl.IsBackgroundOveridden = true;
				}
			}

			{
				Color? color = this.AppearancePropertiesViewModel.ForegroundColor;

				if (color.HasValue == false)
				{
					this.m_chartControl.SetResourceReference(Control.ForegroundProperty, "ThemeForegroundBrush");
					this.m_chartControl.IsForegroundOveridden = false;
				}
				else
				{
					this.m_chartControl.Foreground = new SolidColorBrush(color.Value);
					this.m_chartControl.IsForegroundOveridden = true;
				}
			}

			{
				Color? color = this.AppearancePropertiesViewModel.GridColor;

				if (color.HasValue == false)
				{
					this.m_chartControl.SetResourceReference(Control.BorderBrushProperty, "ThemeBorderBrush");
					this.m_chartControl.IsBorderOveridden = false;
				}
				else
				{
					this.m_chartControl.BorderBrush = new SolidColorBrush(color.Value);
					this.m_chartControl.IsBorderOveridden = true;
				}
			}
			
			this.m_chartControl.FontFamily = this.AppearancePropertiesViewModel.FontFamily;
			this.m_chartControl.FontSize = this.AppearancePropertiesViewModel.FontSize;
			this.m_chartControl.FontWeight = this.AppearancePropertiesViewModel.FontWeight;
			this.m_chartControl.FontStyle = AppearancePropertiesViewModel.FontStyle;  

			// Clearing the flag makes ApplyCommand re-query and disable itself.
			this.IsDirty = false;
		}

		private void OnCancel()
		{
			this.RequestClose?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Opens a WinForms FontDialog with effects hidden, seeded from the appearance section's
		/// font. The chosen font is written back only when the dialog returns OK.
		/// </summary>
		private void OnOpenFonts()
		{
			if (this.Parent != null)
			{
				using (var dialog = new System.Windows.Forms.FontDialog())
				{
					dialog.ShowEffects = false;
					dialog.Font = this.AppearancePropertiesViewModel.Font;

					System.Windows.Forms.IWin32Window win = System.Windows.Forms.Control.FromHandle(new WindowInteropHelper(this.Parent).Handle);

					if (dialog.ShowDialog(win) == System.Windows.Forms.DialogResult.OK)
					{
						this.AppearancePropertiesViewModel.Font = dialog.Font;
					}
				}
			}
		}

		#endregion Private Methods
	}
}
