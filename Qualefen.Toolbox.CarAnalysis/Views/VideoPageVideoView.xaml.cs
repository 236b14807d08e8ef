/*
 * Lays out the current and datum videos on the page canvas with no chart, so the two videos share
 * the whole canvas. The layout runs again on size changes and on the expanded and has-data events
 * wired up in the constructor, which Dispose removes.
 */
namespace Qualefen.Toolbox.CarAnalysis.Views
{
	using System;
	using System.Windows;

	public partial class VideoPageVideoView : IDisposable
    {
        public VideoPageVideoView()
        {
            this.InitializeComponent();
            
            this.CurrentVideo.IsExpandedChanged += HandleMediaControlStateChanged;
			this.DatumVideo.IsExpandedChanged += HandleMediaControlStateChanged;
			this.DatumVideo.HasDataChanged += HandleMediaControlStateChanged;
        }

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

        protected virtual void Dispose(bool disposing)
        {
            if ( disposing )
            {
				this.CurrentVideo.IsExpandedChanged -= HandleMediaControlStateChanged;
				this.DatumVideo.IsExpandedChanged -= HandleMediaControlStateChanged;
				this.DatumVideo.HasDataChanged -= HandleMediaControlStateChanged;
            }
        }

        bool HorizontalLayout { get; set; }

        protected override void OnRenderSizeChanged ( SizeChangedInfo sizeInfo )
        {
            base.OnRenderSizeChanged( sizeInfo );

			this.ArrangeControls();
        }

		private void HandleMediaControlStateChanged(object sender, EventArgs e)
		{
			this.ArrangeControls();
		}

		private void ArrangeControls ( )
		{
            // Passing null for the chart keeps it out of both the visibility logic and the column
            // count.
            VideoPageView.ArrangeControls(this.PageCanvas, this.CurrentVideo, this.DatumVideo, null);
		}
    }
}
