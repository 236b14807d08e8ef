/*
 * Two property-grid view models copy filtering and layout settings from a
 * MetricOverviewChartControl when built, and the user edits those copies. Each setter acts only on
 * a real change and then sets IsDirty on the shared PropertiesViewModel. Nothing is written back
 * to the control here. The layout model also raises PropertyChanged for ShowGrid and
 * ShowCursorValues, but not for AutoSizeCursorRegion.
 */
using System.ComponentModel;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;
using DordaVio.Toolbox.Displays.MetricOverviewChart.SyncfusionCustomEditors;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	[Editor(typeof(bool), typeof(YesNoComboBoxEditor))]
    internal class FilteringPropertiesViewModel
    {
        /// <summary>
        /// The two values are copied once here; later changes on the control are not reflected.
        /// </summary>
        internal FilteringPropertiesViewModel(MetricOverviewChartControl chartControl, PropertiesViewModel propertiesViewModel)
        {
            m_showOutOfRangeData = chartControl.ShowOutOfRangeData;
            m_includeSlowLaps = chartControl.IncludeSlowLaps;
            m_propertiesViewModel = propertiesViewModel;
        }

        [DisplayName("Show out of range data")]
        public bool ShowOutOfRangeData
        {
            get
            {
                return m_showOutOfRangeData;
            }
            set
            {
                // Reassigning the current value is ignored, so IsDirty stays untouched.
                if (value != m_showOutOfRangeData)
                {
                    m_showOutOfRangeData = value;
                    m_propertiesViewModel.IsDirty = true;
                }
            }
        }

        [DisplayName("Default slow laps")]
        public bool IncludeSlowLaps
        {
            get
            {
                return m_includeSlowLaps;
            }
            set
            {
                if (value != m_includeSlowLaps)
                {
                    m_includeSlowLaps = value;
                    m_propertiesViewModel.IsDirty = true;
                }
            }
        }

        private PropertiesViewModel m_propertiesViewModel;
        private bool m_showOutOfRangeData;
        private bool m_includeSlowLaps;
    }

	[Editor(typeof(bool), typeof(YesNoComboBoxEditor))]
	internal class LayoutPropertiesViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// The event-args objects are cached in static fields so each notification reuses one
		/// instance instead of allocating.
		/// </summary>
		private static readonly PropertyChangedEventArgs s_showGridPropertyChangedEventArgs =
			new PropertyChangedEventArgs("ShowGrid");

		private static readonly PropertyChangedEventArgs s_showCursorPropertyValuesEventArgs =
			new PropertyChangedEventArgs("ShowCursorValues");

		internal LayoutPropertiesViewModel(MetricOverviewChartControl chartControl, PropertiesViewModel propertiesViewModel)
		{
			m_propertiesViewModel = propertiesViewModel;
			m_showGrid = chartControl.ShowGrid;
			m_showCursorValues = chartControl.ShowCursorValues;
			// Unlike the other two values, this goes through the property setter, so a true value
			// from the control already sets IsDirty during construction; m_propertiesViewModel is
			// assigned first so that setter has a target.
			AutoSizeCursorRegion = chartControl.AutoSizeCursorRegion;
		}

		[DisplayName("Show grid")]
		public bool ShowGrid
		{
			get { return m_showGrid; }
			set
			{
				if (value != m_showGrid)
				{
					m_showGrid = value;
					OnPropertyChanged(s_showGridPropertyChangedEventArgs);
					m_propertiesViewModel.IsDirty = true;
				}
			}
		}

		[DisplayName("Show cursor values")]
		public bool ShowCursorValues
		{
			get { return m_showCursorValues; }
			set
			{
				if (value != m_showCursorValues)
				{
					m_showCursorValues = value;
					OnPropertyChanged(s_showCursorPropertyValuesEventArgs);
					m_propertiesViewModel.IsDirty = true;
				}
			}
		}

		[DisplayName("Auto-size cursor region")]
		public bool AutoSizeCursorRegion
        {
		    get { return m_autoSizeCursorRegion; }
            set
            {
                if (value != m_autoSizeCursorRegion)
                {
                    m_autoSizeCursorRegion = value;
                    m_propertiesViewModel.IsDirty = true;
                }            
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null) PropertyChanged(this, args);
        }

        private PropertiesViewModel m_propertiesViewModel;
        private bool m_showGrid;
		private bool m_showCursorValues;
	    private bool m_autoSizeCursorRegion;
	}
}
