/*
 * Lays out a page by hand on a canvas, placing the current video, an optional datum video, the
 * channel values panel and the map at absolute coordinates to the right of the map segments. Every
 * render size change, and every show or hide of the datum video, runs ArrangeControls.
 * ArrangeControls measures the canvas, takes off the map segments' width plus a gap, and picks one
 * of six layouts from the width-to-height ratio of what is left, with separate cut-offs for when
 * the datum video is visible. The layout methods switch the channel values between a horizontal
 * and a vertical tile style before reading its ActualHeight, so its height can feed the video and
 * map sizes. Dispose unhooks the visibility handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Qualefen.Toolbox.Assets;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
	public partial class CornersPageVideoView
	{
		/// <summary>
		/// Spacing placed between controls. Some formulas also use a literal 10 or 20 (one or two
		/// gaps), so changing this constant alone does not change those.
		/// </summary>
		private const double s_defaultGap = 10.0;
		/// <summary>
		/// Size floors for the map. The width floor is consulted only by SetLandscapeWithoutDatum,
		/// and the height floor only by SetPortraitWithDatum when it caps the video height.
		/// </summary>
		private const double s_minimumMapWidth = 250.0;
		private const double s_minimumMapHeight = 200.0;
		/// <summary>
		/// The width given to the vertical channel values panel, and also the per-item width used
		/// to estimate whether a horizontal row of values fits. The WithDatum value plays both
		/// roles in the datum layouts.
		/// </summary>
		private const double s_defaultVerticalChannelValuesWidth = 150.0;
		private const double s_defaultVerticalChannelValuesWithDatumWidth = 250.0;

		/// <summary>
		/// Cut-offs for the ratio of remaining width to remaining height. Below the first value of
		/// a pair gives portrait, below the second gives normal, and anything else gives landscape.
		/// For example, without the datum video, a remaining area of 900 by 600 gives 1.5, which is
		/// not below 1.5, so landscape is chosen.
		/// </summary>
		private const double s_transitionPortraitToNormalWithDatum = 1.1;
		private const double s_transitionNormalToLandscapeWithDatum = 2.5;
		private const double s_transitionPortraitToNormal = 1.0;
		private const double s_transitionNormalToLandscape = 1.5;

		/// <summary>
		/// Overwritten by every ArrangeControls call that has a non-zero canvas size.
		/// </summary>
		private double m_renderAreaRatio = ToolboxAssets.VideoRatio;

		/// <summary>
		/// Canvas size from the last arrange. The layout methods anchor controls to the right and
		/// bottom edges with these values, while their remainingWidth and remainingHeight
		/// parameters shrink to leave whatever space is left for the map.
		/// </summary>
		private double m_availableWidth;
		private double m_availableHeight;
		private double m_mapSegmentsWidth;

		/// <summary>
		/// Looked up by key in the constructor; `as` leaves a field null if its key is missing.
		/// </summary>
		private Style m_horizontalChannelValuesTileStyle;
		private Style m_verticalChannelValuesTileStyle;

		public CornersPageVideoView()
		{
			InitializeComponent();

			// Showing or hiding the datum video switches between the with-datum and without-datum
			// layout families.
			DatumVideo.IsVisibleChanged += DatumVideo_IsVisibleChanged;

			m_horizontalChannelValuesTileStyle = Resources["ChannelValuesControlHorizontalTileStyle"] as Style;
			m_verticalChannelValuesTileStyle = Resources["ChannelValuesControlVerticalTileStyle"] as Style;
		}

		/// <summary>
		/// Detaches the handler so that DatumVideo no longer holds this view through its event.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				DatumVideo.IsVisibleChanged -= DatumVideo_IsVisibleChanged;
			}
		}

		private Boolean HorizontalLayout { get; set; }

		private void DatumVideo_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
		{
			ArrangeControls();
		}

		/// <summary>
		/// The base handler runs first, then the controls are placed for the new size.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			ArrangeControls();
		}

		private void ArrangeControls()
		{
			// Before the first layout pass these are 0. The guard below skips arranging until the
			// canvas has a real size, which also avoids dividing by a zero height.
			m_availableWidth = PageCanvas.ActualWidth;
			m_availableHeight = PageCanvas.ActualHeight;

			if (m_availableWidth > 0.0 && m_availableHeight > 0.0)
			{
				var remainingWidth = m_availableWidth;
				var remainingHeight = m_availableHeight;

				//	Arrange the map segments
				m_mapSegmentsWidth = MapSegments.ActualWidth;
				// The segments are stretched to full height, but their width is taken as it
				// already is.
				MapSegments.Height = m_availableHeight;

				// Example: a 1200 by 600 canvas with 190-wide segments leaves a width of 1000, so
				// the ratio is 1000/600 ≈ 1.67.
				remainingWidth -= m_mapSegmentsWidth + s_defaultGap;

				//	Check which layout to use...
				m_renderAreaRatio = remainingWidth/remainingHeight;

				if (DatumVideo.IsVisible)
				{
					if (m_renderAreaRatio < s_transitionPortraitToNormalWithDatum)
					{
						SetPortraitWithDatum(remainingWidth, remainingHeight);
					}
					else if (m_renderAreaRatio < s_transitionNormalToLandscapeWithDatum)
					{
						SetNormalWithDatum(remainingWidth, remainingHeight);
					}
					else
					{
						SetLandscapeWithDatum(remainingWidth, remainingHeight);
					}
				}
				else
				{
					if (m_renderAreaRatio < s_transitionPortraitToNormal)
					{
						SetPortraitWithoutDatum(remainingWidth, remainingHeight);
					}
					else if (m_renderAreaRatio < s_transitionNormalToLandscape)
					{
						SetNormalWithoutDatum(remainingWidth, remainingHeight);
					}
					else
					{
						SetLandscapeWithoutDatum(remainingWidth, remainingHeight);
					}
				}
			}
		}

		/// <summary>
		/// Stacks the two videos at the bottom right, puts the vertical channel values to their
		/// left at the level of the upper video, and gives the map the width above them.
		/// </summary>
		private void SetPortraitWithDatum(Double remainingWidth, Double remainingHeight)
		{
			//	Set the videos to fit the remaining width...
			var datumVideoWidth = remainingWidth - (s_defaultVerticalChannelValuesWithDatumWidth + 10);
			var datumVideoHeight = datumVideoWidth/ToolboxAssets.VideoRatio;

			// Caps the video height so that both videos, their gaps and at least the minimum map
			// height fit. For a remaining height of 1000 the cap is (1000 - 200 - 20)/2 = 390.
			var videoHeight = Math.Min(datumVideoHeight, (remainingHeight - s_minimumMapHeight - 20)/2);
			var videoWidth = videoHeight * ToolboxAssets.VideoRatio;

			DatumVideo.Width = videoWidth;
			DatumVideo.Height = videoHeight;
			// The datum video sits in the bottom-right corner, and the current video sits one gap
			// above it.
			Canvas.SetTop(DatumVideo, m_availableHeight - videoHeight);
			Canvas.SetLeft(DatumVideo, m_availableWidth - videoWidth);

			CurrentVideo.Width = videoWidth;
			CurrentVideo.Height = videoHeight;
			Canvas.SetTop(CurrentVideo, m_availableHeight - (2*videoHeight + s_defaultGap));
			Canvas.SetLeft(CurrentVideo, m_availableWidth - videoWidth);

			UpdateChannelValuesStyle(m_verticalChannelValuesTileStyle);

			// The panel is at least 250 wide; otherwise it fills the width left of the videos.
			ChannelValues.Width = Math.Max(s_defaultVerticalChannelValuesWithDatumWidth, remainingWidth - videoWidth - s_defaultGap);
			Canvas.SetTop(ChannelValues, m_availableHeight - (2*videoHeight + s_defaultGap));
			Canvas.SetLeft(ChannelValues, m_mapSegmentsWidth + s_defaultGap);

			// The map takes the height left above both videos and their gaps.
			remainingHeight -= 2*videoHeight + 20;

			Canvas.SetLeft(Map, m_mapSegmentsWidth + s_defaultGap);
			Map.Width = remainingWidth;
			Map.Height = remainingHeight;
		}

		/// <summary>
		/// Stacks the videos at the right with the current video on top, and places a horizontal
		/// row of channel values at the bottom, either beside the videos or across the full width.
		/// </summary>
		private void SetNormalWithDatum(Double remainingWidth, Double remainingHeight)
		{
			//	Set the videos to fit the remaining height...
			var videoHeight = (m_availableHeight - s_defaultGap)/2;
			// Splits the full canvas height between the two videos. For a height of 610 each video
			// is (610 - 10)/2 = 300 high.
			var videoWidth = videoHeight*ToolboxAssets.VideoRatio;

			//	Adjust for width...
			var availableVideoWidth = Math.Min(videoWidth, (remainingWidth - s_defaultVerticalChannelValuesWithDatumWidth - s_defaultGap));
			var availableVideoHeight = availableVideoWidth/ToolboxAssets.VideoRatio;

			//	Before we do this though, check that we have a safe place for the channel values
			UpdateChannelValuesStyle(m_horizontalChannelValuesTileStyle);

			var channelValuesHeight = ChannelValues.ActualHeight;
			// Estimated width for one row: 3 items need 750.
			var requiredWidth = ChannelValues.Items.Count*s_defaultVerticalChannelValuesWithDatumWidth;

			// The row fits beside the uncapped video width, so it spans from the map segments up
			// to the videos, and the map loses only the row's height.
			if (requiredWidth <= remainingWidth - videoWidth)
			{
				ChannelValues.Width = remainingWidth - availableVideoWidth - s_defaultGap;

				remainingHeight -= (channelValuesHeight + s_defaultGap);
			}
			else
			{
				// The row does not fit, so it spans the full width. The videos are then re-fitted
				// into the height above it.
				ChannelValues.Width = remainingWidth;

				remainingHeight -= (channelValuesHeight + s_defaultGap);

				videoHeight = (remainingHeight - s_defaultGap)/2;
				videoWidth = videoHeight*ToolboxAssets.VideoRatio;

				availableVideoWidth = Math.Min(videoWidth, (remainingWidth - s_defaultVerticalChannelValuesWithDatumWidth - s_defaultGap));
				availableVideoHeight = availableVideoWidth/ToolboxAssets.VideoRatio;
			}

			Canvas.SetLeft(ChannelValues, m_mapSegmentsWidth + s_defaultGap);
			Canvas.SetTop(ChannelValues, m_availableHeight - channelValuesHeight);

			CurrentVideo.Width = availableVideoWidth;
			CurrentVideo.Height = availableVideoHeight;
			Canvas.SetTop(CurrentVideo, 0);
			Canvas.SetLeft(CurrentVideo, m_availableWidth - availableVideoWidth);

			DatumVideo.Width = availableVideoWidth;
			DatumVideo.Height = availableVideoHeight;
			Canvas.SetTop(DatumVideo, availableVideoHeight + s_defaultGap);
			Canvas.SetLeft(DatumVideo, m_availableWidth - availableVideoWidth);

			//	Set the map to fill the remaining space...
			remainingWidth -= (availableVideoWidth + s_defaultGap);

			Canvas.SetTop(Map, 0);
			Canvas.SetLeft(Map, m_mapSegmentsWidth + s_defaultGap);
			Map.Width = remainingWidth;
			Map.Height = remainingHeight;
		}

		/// <summary>
		/// Places the two videos side by side along the top right. The horizontal channel values go
		/// under them if the row fits there; otherwise they form a full-width strip along the
		/// bottom.
		/// </summary>
		private void SetLandscapeWithDatum(Double remainingWidth, Double remainingHeight)
		{
			//	Update the channel control elements - get the required available vertical space
			UpdateChannelValuesStyle(m_horizontalChannelValuesTileStyle);

			//	Set the ChannelValues along the bottom...
			var channelValuesHeight = ChannelValues.ActualHeight;

			var availableVideoHeight = m_availableHeight - channelValuesHeight - s_defaultGap;
			var availableVideoWidth = availableVideoHeight * ToolboxAssets.VideoRatio;

			// Each video is limited both by the height left above the channel values and by half
			// the width after reserving 250 and two gaps. For a remaining width of 1500 the second
			// limit is (1500 - 250 - 20)/2 = 615.
			var videoWidth = Math.Min(availableVideoWidth, (remainingWidth - s_defaultVerticalChannelValuesWithDatumWidth - 20)/2);
			var videoHeight = videoWidth/ToolboxAssets.VideoRatio;

			var requiredWidth = ChannelValues.Items.Count*s_defaultVerticalChannelValuesWithDatumWidth;

			// The row fits under both videos, so the map keeps its full height.
			if (requiredWidth <= 2*videoWidth + s_defaultGap)
			{
				ChannelValues.Width = 2*videoWidth + s_defaultGap;
				Canvas.SetTop(ChannelValues, videoHeight + s_defaultGap);
				Canvas.SetLeft(ChannelValues, m_availableWidth - 2*videoWidth - s_defaultGap);
			}
			else
			{
				// The full-width strip at the bottom takes height from the map instead.
				ChannelValues.Width = remainingWidth;

				Canvas.SetTop(ChannelValues, m_availableHeight - channelValuesHeight);
				Canvas.SetLeft(ChannelValues, m_mapSegmentsWidth + s_defaultGap);

				remainingHeight -= (channelValuesHeight + s_defaultGap);
			}

			//	Update the rest...
			CurrentVideo.Width = videoWidth;
			CurrentVideo.Height = videoHeight;
			Canvas.SetTop(CurrentVideo, 0);
			Canvas.SetLeft(CurrentVideo, m_availableWidth - 2*videoWidth - s_defaultGap);

			// Subtracts each video and its gap in turn, leaving the map the width to the left of
			// both.
			remainingWidth -= (videoWidth + s_defaultGap);

			DatumVideo.Width = videoWidth;
			DatumVideo.Height = videoHeight;
			Canvas.SetTop(DatumVideo, 0);
			Canvas.SetLeft(DatumVideo, m_availableWidth - videoWidth);

			remainingWidth -= (videoWidth + s_defaultGap);

			Canvas.SetTop(Map, 0);
			Canvas.SetLeft(Map, m_mapSegmentsWidth + s_defaultGap);
			Map.Width = remainingWidth;
			Map.Height = remainingHeight;
		}

		/// <summary>
		/// From the bottom up: a full-width strip of channel values, the current video at full
		/// width, then the map in whatever height is left.
		/// </summary>
		private void SetPortraitWithoutDatum(Double remainingWidth, Double remainingHeight)
		{
			UpdateChannelValuesStyle(m_horizontalChannelValuesTileStyle);

			//	Set the ChannelValues along the bottom...
			ChannelValues.Width = remainingWidth;

			var channelValuesHeight = ChannelValues.ActualHeight;

			Canvas.SetTop(ChannelValues, m_availableHeight - channelValuesHeight);
			Canvas.SetLeft(ChannelValues, m_mapSegmentsWidth + s_defaultGap);

			remainingHeight -= (channelValuesHeight + s_defaultGap);

			//	Set the main video to fit the remaining width...
			var videoWidth = remainingWidth;
			var videoHeight = videoWidth/ToolboxAssets.VideoRatio;
	
			CurrentVideo.Width = videoWidth;
			CurrentVideo.Height = videoHeight;
			// Places the video's bottom edge one gap above the channel values.
			Canvas.SetTop(CurrentVideo, remainingHeight - videoHeight);
			Canvas.SetLeft(CurrentVideo, m_mapSegmentsWidth + s_defaultGap);

			remainingHeight -= (videoHeight + s_defaultGap);

			Canvas.SetLeft(Map, m_mapSegmentsWidth + s_defaultGap);
			Map.Width = remainingWidth;
			Map.Height = remainingHeight;
		}

		/// <summary>
		/// Puts the current video at the bottom left, with its width filling everything except the
		/// 150-wide vertical channel values at the right. For a remaining width of 1000 the video
		/// is 840 wide.
		/// </summary>
		private void SetNormalWithoutDatum(Double remainingWidth, Double remainingHeight)
		{
			var videoWidth = remainingWidth - (s_defaultVerticalChannelValuesWidth + s_defaultGap);
			var videoHeight = videoWidth/ToolboxAssets.VideoRatio;

			//	Set the main video to fit the remaining width...
			CurrentVideo.Width = videoWidth;
			CurrentVideo.Height = videoHeight;
			Canvas.SetTop(CurrentVideo, m_availableHeight - videoHeight);
			Canvas.SetLeft(CurrentVideo, m_mapSegmentsWidth + s_defaultGap);

			//	Update the channel control elements
			UpdateChannelValuesStyle(m_verticalChannelValuesTileStyle);

			//	Set the ChannelValues along the right...
			ChannelValues.Width = s_defaultVerticalChannelValuesWidth;

			Canvas.SetTop(ChannelValues, 0);
			Canvas.SetLeft(ChannelValues, m_availableWidth - s_defaultVerticalChannelValuesWidth);

			// The map sits above the video and left of the channel values.
			remainingHeight -= (videoHeight + s_defaultGap);
			remainingWidth -= (s_defaultVerticalChannelValuesWidth + s_defaultGap);

			Canvas.SetTop(Map, 0);
			Canvas.SetLeft(Map, m_mapSegmentsWidth + s_defaultGap);
			Map.Width = remainingWidth;
			Map.Height = remainingHeight;
		}

		/// <summary>
		/// Sizes the video to the full remaining height when that still leaves room for the minimum
		/// map width and the vertical channel values. Otherwise it switches to a horizontal row of
		/// values and shrinks the video.
		/// </summary>
		private void SetLandscapeWithoutDatum(Double remainingWidth, Double remainingHeight)
		{
			var availableVideoHeight = remainingHeight;
			var availableVideoWidth = availableVideoHeight * ToolboxAssets.VideoRatio;

			Double videoHeight, videoWidth;

			//	Allow for minimum map width...
			if (availableVideoWidth < (remainingWidth - s_minimumMapWidth - s_defaultVerticalChannelValuesWidth - 20))
			{
				//	Update the channel control elements
				UpdateChannelValuesStyle(m_verticalChannelValuesTileStyle);

				//	Set the ChannelValues along the right...
				ChannelValues.Width = s_defaultVerticalChannelValuesWidth;

				Canvas.SetTop(ChannelValues, 0);
				Canvas.SetLeft(ChannelValues, m_availableWidth - s_defaultVerticalChannelValuesWidth);

				remainingWidth -= (s_defaultVerticalChannelValuesWidth + s_defaultGap);

				videoWidth = availableVideoWidth;
				videoHeight = availableVideoHeight;

				//	Set the main video to fit the remaining width...
				CurrentVideo.Width = videoWidth;
				CurrentVideo.Height = videoHeight;
				Canvas.SetTop(CurrentVideo, 0);
				// Right-aligns the video one gap left of the channel values column.
				Canvas.SetLeft(CurrentVideo, m_availableWidth - videoWidth - s_defaultVerticalChannelValuesWidth - s_defaultGap);

				remainingWidth -= (videoWidth + s_defaultGap);
			}
			else
			{
				UpdateChannelValuesStyle(m_horizontalChannelValuesTileStyle);

				var channelValuesHeight = ChannelValues.ActualHeight;
				var requiredWidth = ChannelValues.Items.Count * s_defaultVerticalChannelValuesWidth;

				availableVideoHeight = remainingHeight - channelValuesHeight - s_defaultGap;
				availableVideoWidth = availableVideoHeight * ToolboxAssets.VideoRatio;

				//	Allow for minimum map width...
				videoWidth = Math.Min(availableVideoWidth, (remainingWidth - s_minimumMapWidth - s_defaultGap));
				videoHeight = videoWidth / ToolboxAssets.VideoRatio;

				// The row fits under the video when the video is at least Count × 150 wide.
				// Otherwise it becomes a full-width strip and the map loses its height.
				if (videoWidth >= requiredWidth)
				{
					ChannelValues.Width = videoWidth;

					Canvas.SetTop(ChannelValues, videoHeight + s_defaultGap);
					Canvas.SetLeft(ChannelValues, m_availableWidth - videoWidth);
				}
				else
				{
					ChannelValues.Width = remainingWidth;

					Canvas.SetTop(ChannelValues, m_availableHeight - channelValuesHeight);
					Canvas.SetLeft(ChannelValues, m_mapSegmentsWidth + s_defaultGap);

					remainingHeight -= (channelValuesHeight + s_defaultGap);
				}

				//	Update the rest...
				CurrentVideo.Width = videoWidth;
				CurrentVideo.Height = videoHeight;
				Canvas.SetTop(CurrentVideo, 0);
				Canvas.SetLeft(CurrentVideo, m_availableWidth - videoWidth);

				remainingWidth -= (videoWidth + s_defaultGap);
			}

			Canvas.SetTop(Map, 0);
			Canvas.SetLeft(Map, m_mapSegmentsWidth + s_defaultGap);
			Map.Width = remainingWidth;
			Map.Height = remainingHeight;
		}

		/// <summary>
		/// Only reassigns the style on a change, so repeated resizes do not force extra layout
		/// passes. UpdateLayout makes ActualHeight current for callers that read it straight after.
		/// </summary>
		private void UpdateChannelValuesStyle(Style style)
		{
			if (ChannelValues.Style != style)
			{
				ChannelValues.Style = style;
				ChannelValues.UpdateLayout();
			}
		}
	}
}
