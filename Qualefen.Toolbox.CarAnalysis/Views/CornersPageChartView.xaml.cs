/*
 * Switches the map and the chart region between side-by-side and stacked grid placement whenever
 * the view's rendered aspect ratio crosses 2. The last layout applied is remembered, so size
 * changes that stay on the same side of the threshold do not rewrite the grid attached properties.
 */
namespace Qualefen.Toolbox.CarAnalysis.Views
{
	using System.Windows;
	using System.Windows.Controls;

    public partial class CornersPageChartView : UserControl
    {
		private const double s_horizontalAspectThreshold = 2.0;

	    private enum ViewLayout
	    {
		    Undetermined,
		    Horizontal,
		    Vertical
	    }
	    
	    /// <summary>
	    /// Starts as Undetermined, the enum's default value, so the first size change always
	    /// applies one of the two layouts.
	    /// </summary>
	    private ViewLayout m_viewLayout;

        public CornersPageChartView()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

	        Size size = sizeInfo.NewSize;

            // A zero height gives an infinite ratio and the horizontal layout, unless the width is
            // also zero; then the ratio is NaN, which fails the test and selects the vertical
            // layout.
            double ratio = size.Width/ sizeInfo.NewSize.Height;
            if ( ratio > s_horizontalAspectThreshold )
                this.ArrangeControlsHorizontally();
            else
                this.ArrangeControlsVertically();
        }

	    private void ArrangeControlsHorizontally()
        {
            if ( m_viewLayout == ViewLayout.Horizontal )
                return;

            m_viewLayout = ViewLayout.Horizontal;

            // Cols
            Grid.SetColumnSpan ( Map, 1 );

            // The map keeps one column across both rows while the chart region fills column 1 over
            // both rows with no margin.
            Grid.SetColumn ( ChartRegion, 1 );
            Grid.SetColumnSpan ( ChartRegion, 1 );

            // Rows
			Grid.SetRowSpan ( Map, 2 );

            Grid.SetRow ( ChartRegion, 0 );
			Grid.SetRowSpan ( ChartRegion, 2 );

            // Margin
            ChartRegion.Margin = new Thickness ( 0.0 );
        }

        private void ArrangeControlsVertically()
        {
            if ( m_viewLayout == ViewLayout.Vertical )
                return;

            m_viewLayout = ViewLayout.Vertical;
			
            // Cols
            Grid.SetColumnSpan ( Map, 2 );

            Grid.SetColumn ( ChartRegion, 0 );
            Grid.SetColumnSpan ( ChartRegion, 2 );      // 100%

            // Rows
			Grid.SetRowSpan ( Map, 1 );                 // Map only

            Grid.SetRow ( ChartRegion, 1 );
			Grid.SetRowSpan ( ChartRegion, 1 );         // Below map
            
            // Margin
            ChartRegion.Margin = new Thickness ( 0.0, 10.0, 0.0, 0.0 );
        }
    }
}
