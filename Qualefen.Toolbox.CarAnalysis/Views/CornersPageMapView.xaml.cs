/*
 * Rearranges the map, channel values and metrics in a grid based on the grid's aspect ratio and
 * width. Landscape layouts use the horizontal tile style with auto-height metrics, while portrait
 * layouts stack the metrics under the map and match them to the channel values' height.
 */
namespace Qualefen.Toolbox.CarAnalysis.Views
{
	using System.Windows;
	using System.Windows.Controls;

	public partial class CornersPageMapView : UserControl
	{
	    private Style s_verticalStyle;
		private Style s_horizontalStyle;
		private double s_minLandscapeAspectRatio = 0.8;
		private double s_minWidthForValues = 1020;
		private Thickness s_metricsMarginNormal = new Thickness ( 10.0, 0.0, 0.0, 0.0 );
		private Thickness s_metricsMarginPortrait = new Thickness ( 10.0, 10.0, 0.0, 0.0 );
     
        public CornersPageMapView()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.ArrangeControls();
        }
		
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// FindResource throws when a key is missing, and the as cast leaves a field null when
			// the resource is not a Style.
			this.s_verticalStyle = this.FindResource ( "ChannelValuesControlVerticalTileStyle" ) as Style;
			this.s_horizontalStyle = this.FindResource ( "ChannelValuesControlHorizontalTileStyle" ) as Style;
		}

		private void ArrangeControls()
		{
			double totalWidth = this.Grid.ActualWidth;
			double totalHeight = this.Grid.ActualHeight;

			// A zero height gives an infinite ratio and the landscape layout; zero width and zero
			// height give NaN, which fails the test and selects portrait.
			double ratio = totalWidth / totalHeight;
			if ( ratio >= this.s_minLandscapeAspectRatio )
			{
				this.SetLandscapeLayout( totalWidth );
			}
			else
			{
				this.SetPortraitLayout( totalWidth, totalHeight);
			}
		}

		private void SetLandscapeLayout(double availableWidth)
		{
			// Set bottom metrics
			Grid.SetRow ( this.Metrics, 0 );
            // NaN puts a height set by the portrait layout back to automatic sizing.
            this.Metrics.Height = double.NaN;
            this.Metrics.Margin = this.s_metricsMarginNormal;

			// Map
            Grid.SetColumnSpan ( this.Map, 1 );

			// Channel values
			this.ChannelValues.Style = this.s_horizontalStyle;
			// At 1020 or wider the channel values stay in one column and the metrics span two rows
			// beside them; when narrower, the channel values take both columns and the metrics
			// drop to one row.
			if ( availableWidth >= this.s_minWidthForValues )
			{
				Grid.SetColumnSpan ( this.ChannelValues, 1 );

				// Make met span two rows
				Grid.SetRowSpan ( this.Metrics, 2 );
			}
			else
			{
				Grid.SetColumnSpan ( this.ChannelValues, 2 );

				// Met now one row
				Grid.SetRowSpan ( this.Metrics, 1 );
			}
		}

		private void SetPortraitLayout(double availableWidth, double availableHeight)
		{
			// Set bottom metrics
			Grid.SetRow ( this.Metrics, 1 );
			Grid.SetRowSpan ( this.Metrics, 1 );

			// Map
			Grid.SetColumnSpan ( this.Map, 2 );

			// Channel values
			Grid.SetColumnSpan ( this.ChannelValues, 1 );
			this.ChannelValues.Style = this.s_verticalStyle;
			// Measuring after the vertical style is applied gives the channel values' desired
			// height, which the metrics copy so both sit at the same height.
			this.ChannelValues.Measure( new Size(availableWidth, availableHeight) );
			this.Metrics.Height = this.ChannelValues.DesiredSize.Height;
            this.Metrics.Margin = this.s_metricsMarginPortrait;
		}
	}
}
