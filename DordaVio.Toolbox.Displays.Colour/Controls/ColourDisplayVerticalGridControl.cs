/*
 * Runs a vertical colour-display grid that also keeps a list of per-data-selection display
 * entries, each holding the data selection, its outing caption and a brush. The list is rebuilt
 * whenever the data selection view models, the source, the task or the task's data selections
 * change, and a single entry is patched when a subscribed selection's caption or colour changes.
 * The data selections it is subscribed to are tracked so their handlers can be removed when the
 * view model set changes or a selection terminates. Each rebuild or patch marks column widths
 * dirty, and column sizing uses a fixed width unless outing text is shown.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Colour.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.Displays.Colour.Controls
{
	public class ColourDisplayVerticalGridControl : ColourDisplayGridControlBase
	{
		#region Fields

		/// <summary>
		/// Mirrors the handlers attached in HookUpDataSelection, so UnhookDataSelection can remove
		/// exactly those that were added.
		/// </summary>
		List<DataSelection> m_subscribedDataSelections = new List<DataSelection>();

		/// <summary>
		/// Replaced wholesale on each rebuild rather than edited, so PropertyChanged fires once per
		/// refresh.
		/// </summary>
		IEnumerable<DataSelectionPropertiesViewModel> m_dataSelectionDisplayProperties = new List<DataSelectionPropertiesViewModel>();

		#endregion // Fields

		#region Constructors

		static ColourDisplayVerticalGridControl()
		{
			// Points the default style key at this type so its own control template is used.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColourDisplayVerticalGridControl), new FrameworkPropertyMetadata(typeof(ColourDisplayVerticalGridControl)));
		}
		#endregion //Constructor

		#region Properties

		protected override void OnSourceChanged(ITaskSource oldValue, ITaskSource newValue)
		{
			base.OnSourceChanged(oldValue, newValue);
			RefreshDataSelectionDisplayProperties();
		}

		#region DataSelectionItemViewModels

		public IEnumerable<DataSelectionItemViewModel> DataSelectionItemViewModels
		{
			get => GetValue(DataSelectionItemViewModelsProperty) as IEnumerable<DataSelectionItemViewModel>;
			set => SetValue(DataSelectionItemViewModelsProperty, value);
		}

		public static readonly DependencyProperty DataSelectionItemViewModelsProperty =
			DependencyProperty.Register("DataSelectionItemViewModels",
				typeof(IEnumerable<DataSelectionItemViewModel>),
				typeof(ColourDisplayVerticalGridControl),
				new FrameworkPropertyMetadata(OnDataSelectionItemViewModelsChanged));

		static void OnDataSelectionItemViewModelsChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayVerticalGridControl)d).OnDataSelectionItemViewModelsChanged();
		}

		void OnDataSelectionItemViewModelsChanged()
		{
			// Iterates a copy because UnhookDataSelection removes entries from
			// m_subscribedDataSelections; enumerating the list itself would throw once it changes.
			foreach (var dataSelection in m_subscribedDataSelections.ToList())
			{
				UnhookDataSelection(dataSelection);
			}

			if (DataSelectionItemViewModels != null)
			{
				// Subscribes to the data selection behind each view model, in the order the view
				// models are given.
				foreach (var dataSelection in DataSelectionItemViewModels.Select(d => d.DataSelectionItem.DataSelection))
				{
					HookUpDataSelection(dataSelection);
				}
			}
			RefreshDataSelectionDisplayProperties();
		}

		#endregion // DataSelectionItemViewModels

		#region DataSelectionDisplayProperties

		public IEnumerable<DataSelectionPropertiesViewModel> DataSelectionDisplayProperties
		{
			get => m_dataSelectionDisplayProperties;
			private set
			{
				if (m_dataSelectionDisplayProperties != value)
				{
					m_dataSelectionDisplayProperties = value;
					OnPropertyChanged();
				}
			}
		}

		#endregion // DataSelectionDisplayProperties

		#region ShowOuting

		public bool ShowOuting
		{
			get => (bool)GetValue(ShowOutingProperty);
			set => SetValue(ShowOutingProperty, value);
		}

		public static readonly DependencyProperty ShowOutingProperty =
			DependencyProperty.Register("ShowOuting",
				typeof(bool),
				typeof(ColourDisplayVerticalGridControl),
				new FrameworkPropertyMetadata(OnShowOutingChanged));

		static void OnShowOutingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayVerticalGridControl)d).OnShowOutingChanged();
		}

		void OnShowOutingChanged()
		{
			// the width of the headers may vary
			SetColumnWidthDirty();
		}
		#endregion // ShowOuting

		#region ShowOutingText

		public bool ShowOutingText
		{
			get => (bool)GetValue(ShowOutingTextProperty);
			set => SetValue(ShowOutingTextProperty, value);
		}

		public static readonly DependencyProperty ShowOutingTextProperty =
			DependencyProperty.Register("ShowOutingText",
				typeof(bool),
				typeof(ColourDisplayVerticalGridControl),
				new FrameworkPropertyMetadata(OnShowOutingTextChanged));

		static void OnShowOutingTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayVerticalGridControl)d).OnShowOutingTextChanged();
		}

		void OnShowOutingTextChanged()
		{
			// the width of the headers may vary
			SetColumnWidthDirty();
		}
		#endregion // ShowOutingText

		#endregion // Properties

		#region Event Handlers

		void dataSelection_CaptionChanged(object sender, EventArgs e)
		{
			// A caption or colour change patches just the matching entry instead of rebuilding the
			// whole list.
			UpdateDataSelectionPropertiesViewModel((DataSelection)sender);
		}

		void dataSelection_ColorChanged(object sender, EventArgs e)
		{
			UpdateDataSelectionPropertiesViewModel((DataSelection)sender);
		}

		void dataSelection_Terminating(object sender, EventArgs e)
		{
			// Unhooking releases this control's handlers on the terminating selection; its display
			// entry stays until the next rebuild.
			UnhookDataSelection((DataSelection)sender);
		}

		void UnhookDataSelection(DataSelection dataSelection)
		{
			dataSelection.CaptionChanged -= dataSelection_CaptionChanged;
			dataSelection.ColorChanged -= dataSelection_ColorChanged;
			dataSelection.Terminating -= dataSelection_Terminating;
			m_subscribedDataSelections.Remove(dataSelection);
		}

		void HookUpDataSelection(DataSelection dataSelection)
		{
			dataSelection.CaptionChanged += dataSelection_CaptionChanged;
			dataSelection.ColorChanged += dataSelection_ColorChanged;
			dataSelection.Terminating += dataSelection_Terminating;
			m_subscribedDataSelections.Add(dataSelection);
		}

		protected override void Source_TaskChanged(object sender, EventArgs e)
		{
			base.Source_TaskChanged(sender, e);
			RefreshDataSelectionDisplayProperties();
		}

		protected override void m_task_DataSelectionsChanged(object sender, EventArgs e)
		{
			RefreshDataSelectionDisplayProperties();
		}

		/// <summary>
		/// Builds one entry per view model in the same order, taking the name from OutingCaption
		/// and the brush from Colour; e.g. two view models give two entries, and a null collection
		/// gives an empty list.
		/// </summary>
		void RefreshDataSelectionDisplayProperties()
		{
			var displayProperties = new List<DataSelectionPropertiesViewModel>();

			if (DataSelectionItemViewModels != null)
			{
				foreach (var item in DataSelectionItemViewModels)
				{
					displayProperties.Add(new DataSelectionPropertiesViewModel()
					{
						DataSelection = item.DataSelectionItem.DataSelection,
						Name = item.DataSelectionItem.OutingCaption,
						Colour = ColorToBrush(item.DataSelectionItem.Colour)
					});
				}
			}

			DataSelectionDisplayProperties = displayProperties;

			// The column widths need to be re-set
			SetColumnWidthDirty();
		}

		void UpdateDataSelectionPropertiesViewModel(DataSelection dataSelection)
		{
			if (DataSelectionItemViewModels != null)
			{
				// Entries are matched by reference; if the selection has no entry, nothing is
				// updated.
				var dataSelectionViewModel = DataSelectionDisplayProperties.FirstOrDefault(d => d.DataSelection == dataSelection);
				if (dataSelectionViewModel != null)
				{
					// Update the Name
					dataSelectionViewModel.Name = dataSelection?.Outing?.Caption;

					// Update the colour
					dataSelectionViewModel.Colour = ColorToBrush(dataSelection.Color);
					SetColumnWidthDirty();
				}
			}
		}

		#endregion // Event Handlers

		#region Layout

		/// <summary>
		/// Uses the same fixed-width-then-target step as the base so the GridView re-measures; with
		/// ShowOutingText the column auto-sizes to its content.
		/// </summary>
		protected override void ResizeColumn(GridViewColumn column)
		{
			if (column != null)
			{
				if (double.IsNaN(column.Width))
					column.Width = 1;
				// 30 should be enough to contain the icon and symbol. We do not need to measure headers.
				column.Width = ShowOutingText ? double.NaN : 30;
			}
		}

		#endregion // Layout
	}
}
