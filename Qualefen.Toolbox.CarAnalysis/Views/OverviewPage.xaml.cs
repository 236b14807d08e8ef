/*
 * Switches the page's grid between a landscape, a normal and a portrait arrangement of the map,
 * track, metrics and media controls. The choice depends on the container's aspect ratio and size.
 * It is remade on every render-size change, when the media control raises HasDataChanged, and when
 * the injected view model's track map raises TrackChanged. The normal and portrait layouts call
 * UpdateLayout and then read the measured row heights. Rows that come out at 260 or less hide the
 * map images or switch to the tall map and track grids.
 */
using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.Toolbox.Infrastructure.Controls;
using Qualefen.Toolbox.Models;
using Microsoft.Practices.Unity;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
	/// <summary>
	/// Interaction logic for OverviewPage.xaml
	/// </summary>
	public partial class OverviewPage : UserControlWithTitle
	{
		#region Constants

		/// <summary>
		/// Compared with measured heights after UpdateLayout: rows 0 and 1 together in the normal
		/// layout, row 0 alone in the portrait layout.
		/// </summary>
		const double s_mapTransitionHeight = 260; // 520 / 2 (two rows)
		/// <summary>
		/// Together with the width below, marks a "small" container within the ratio band from 1 up
		/// to 2.5; in the portrait layout, height alone also decides where the media control goes.
		/// </summary>
		const double s_tallTransitionHeight = 870;
		const double s_tallTransitionWidth = 740;
		/// <summary>
		/// Width/height below 1 gives portrait, 2.5 or more gives landscape, and anything between
		/// gives normal unless the container is small.
		/// </summary>
		const double s_portraitAspectRatioThreshold = 1d;
		const double s_normalAspectRatioThreshold = 2.5;

		#endregion

		#region Grid lengths

		/// <summary>
		/// Shared GridLength values that the layout methods assign to the column widths and row
		/// heights.
		/// </summary>
		readonly GridLength s_gridLengthStar = new GridLength(1d, GridUnitType.Star);
		readonly GridLength s_gridLengthTwoStar = new GridLength(2d, GridUnitType.Star);
		readonly GridLength s_gridLengthThreeStar = new GridLength(3d, GridUnitType.Star);
		readonly GridLength s_gridLengthAuto = new GridLength(0d, GridUnitType.Auto);

		#endregion

		#region Constructor

		public OverviewPage()
		{
			InitializeComponent();
			// When the media control's data changes, the layout is chosen again.
			MediaControl.HasDataChanged += MediaControl_HasDataChanged;
		}

		#endregion

		#region OnRenderSizeChanged

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// Every resize re-runs the layout choice.
			ArrangeControls();
		}

		#endregion

		#region ViewModel

		/// <summary>
		/// Track map of the current view model, kept so its TrackChanged handler can be detached on
		/// replacement; SetNormalLayout also reads its Track.
		/// </summary>
		ITrackMapModel m_trackMap;

		/// <summary>
		/// Unity injects the view model through this setter; the getter casts DataContext back to
		/// the view model type.
		/// </summary>
		[Dependency]
		public OverviewPageViewModel ViewModel
		{
			get { return (OverviewPageViewModel)DataContext; }
			set
			{
				// Remove event handlers from the current Track Map Model (if we have one)
				if (m_trackMap != null)
				{
					// Detaching first stops a replaced track map from keeping this page
					// subscribed.
					m_trackMap.TrackChanged -= m_trackMap_TrackChanged;
				}

				// Set the new DataContext
				DataContext = value;

				// Add event handlers for events on the new track map model
				m_trackMap = value != null ? value.TrackMap : null;
				// A null view model or a null TrackMap leaves m_trackMap null with no
				// subscription.
				if (m_trackMap != null)
				{
					m_trackMap.TrackChanged += m_trackMap_TrackChanged;
				}
			}
		}

		#endregion

		#region MediaControl_HasDataChanged

		private void MediaControl_HasDataChanged(object sender, EventArgs e)
		{
			ArrangeControls();
		}

		#endregion

		#region m_trackMap_TrackChanged

		private void m_trackMap_TrackChanged(object sender, EventArgs e)
		{
			// Whether a track is loaded changes row 2's height in the normal layout.
			ArrangeControls();
		}

		#endregion

		#region Layout methods

		void ArrangeControls()
		{
			// Avoid divide-by-zero when arranging for the first time
			if (ContainerGrid.ActualHeight == 0)
			{
				// Before the first measure, ActualHeight is 0, so the normal layout is used
				// without computing a ratio.
				SetNormalLayout();
			}
			else
			{
				// Set layout to an alternative if it is configured and we are outside the normal limits
				double aspectRatio = ContainerGrid.ActualWidth / ContainerGrid.ActualHeight;
				// Examples: 1600x500 gives 3.2, so landscape; 1200x600 gives 2.0 and a width above
				// 740, so normal; 700x600 gives about 1.17 with both limits crossed, so portrait.
				if (aspectRatio < s_portraitAspectRatioThreshold)
				{
					SetPortraitLayout();
				}
				else if (aspectRatio < s_normalAspectRatioThreshold)
				{
					// Check if both minimum dimensions have been crossed that should revert to the portrait layout
					if (ContainerGrid.ActualHeight < s_tallTransitionHeight &&
						ContainerGrid.ActualWidth <= s_tallTransitionWidth)
					{
						SetPortraitLayout();
					}
					else
					{
						SetNormalLayout();
					}
				}
				else
				{
					SetLandscapeLayout();
				}
			}
		}

		void SetLandscapeLayout()
		{
			Column0.Width = s_gridLengthStar;
			Column1.Width = s_gridLengthStar;
			Column2.Width = s_gridLengthAuto;
			Column3.Width = s_gridLengthAuto;

			Row0.Height = s_gridLengthAuto;
			Row1.Height = s_gridLengthAuto;
			Row2.Height = s_gridLengthStar;

			// "as Style" yields null if the resource is not a Style.
			MetricsControl.Style = FindResource("MetricsControlVerticalTileStyle") as Style;

			// All four controls sit side by side in row 2, which takes the star height, while rows
			// 0 and 1 are auto.
			SetGridPosition(Map, 0, 2, 1, 1);
			SetGridPosition(Track, 1, 2, 1, 1); 
			SetGridPosition(Metrics, 2, 2, 1, 1); 
			SetGridPosition(Media, 3, 2, 1, 1);

			MapGridNormal.Visibility = Visibility.Visible;
			MapGridTall.Visibility = Visibility.Collapsed;
			
			TrackGridNormal.Visibility = Visibility.Visible;
			TrackGridTall.Visibility = Visibility.Collapsed;

			MapImageNormal.Visibility = MapImageTall.Visibility = Visibility.Visible;
		}

		void SetNormalLayout()
		{
			Column0.Width = s_gridLengthStar;
			Column1.Width = s_gridLengthAuto;
			Column2.Width = s_gridLengthAuto;
			Column3.Width = s_gridLengthTwoStar;

			Row0.Height = s_gridLengthAuto;
			Row1.Height = s_gridLengthTwoStar;
			// Row 2 holds the Track control; without a loaded track it shrinks to auto instead of
			// taking three stars.
			Row2.Height = (m_trackMap == null || m_trackMap.Track == null) ? s_gridLengthAuto : s_gridLengthThreeStar;

			MetricsControl.Style = FindResource("MetricsControlHorizontalTileStyle") as Style;

			// Map spans rows 0 and 1 of column 0, Track sits below it, Metrics is at the top of
			// column 3, and Media fills rows 1 and 2 of column 3.
			SetGridPosition(Map, 0, 0, 1, 2);
			SetGridPosition(Metrics, 3, 0, 1, 1);
			SetGridPosition(Track, 0, 2, 1, 1); 
			SetGridPosition(Media, 3, 1, 1, 2);

			MapGridNormal.Visibility = Visibility.Visible;
			MapGridTall.Visibility = Visibility.Collapsed;

			TrackGridNormal.Visibility = Visibility.Visible;
			TrackGridTall.Visibility = Visibility.Collapsed;

			// Update layout
			UpdateLayout();

			// UpdateLayout forces a measure so the row heights reflect the new definitions; for
			// example, 120 plus 130 gives 250, which is at most 260, so the images are collapsed.
			if (Row0.ActualHeight + Row1.ActualHeight <= s_mapTransitionHeight)
			{
				MapImageNormal.Visibility = MapImageTall.Visibility = Visibility.Collapsed;
			}
			else
			{
				MapImageNormal.Visibility = MapImageTall.Visibility = Visibility.Visible;
			}
		}

		void SetPortraitLayout()
		{
			Column0.Width = s_gridLengthStar;
			Column1.Width = s_gridLengthStar;
			Column2.Width = s_gridLengthAuto;
			Column3.Width = s_gridLengthAuto;

			Row0.Height = s_gridLengthStar;
			Row1.Height = s_gridLengthAuto;
			Row2.Height = s_gridLengthAuto;

			MetricsControl.Style = FindResource("MetricsControlVerticalTileStyle") as Style;

			// Map and Track share row 0, and Metrics spans rows 0 and 1 in column 2.
			SetGridPosition(Map, 0, 0, 1, 1);
			SetGridPosition(Track, 1, 0, 1, 1); 
			SetGridPosition(Metrics, 2, 0, 1, 2);

			// Depending on the overall height available, adjust the height of the Media control relative to the Map/Track controls
			int mediaSpan, mediaRow;

			// The third argument is a column span. For example, a height of 800 puts Media in row
			// 1 across columns 0 and 1; 870 or more puts it in row 2 across three columns.
			if (ContainerGrid.ActualHeight < s_tallTransitionHeight)
			{
				mediaSpan = 2;
				mediaRow = 1;
			}
			else
			{
				mediaSpan = 3;
				mediaRow = 2;
			}

			SetGridPosition(Media, 0, mediaRow, mediaSpan);

			MapImageNormal.Visibility = MapImageTall.Visibility = Visibility.Visible;

			// Update layout
			UpdateLayout();

			// Once measured, a row 0 of 260 or less swaps the map and track to their tall
			// variants.
			if (Row0.ActualHeight <= s_mapTransitionHeight)
			{
				MapGridNormal.Visibility = Visibility.Collapsed;
				MapGridTall.Visibility = Visibility.Visible;
				TrackGridNormal.Visibility = Visibility.Collapsed;
				TrackGridTall.Visibility = Visibility.Visible;
			}
			else
			{
				MapGridNormal.Visibility = Visibility.Visible;
				MapGridTall.Visibility = Visibility.Collapsed;
				TrackGridNormal.Visibility = Visibility.Visible;
				TrackGridTall.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Sets all four attached properties every time, so spans from a previous layout never
		/// carry over.
		/// </summary>
		static void SetGridPosition(FrameworkElement element, int column, int row, int columnSpan = 1, int rowSpan = 1)
		{
			Grid.SetColumn(element, column);
			Grid.SetRow(element, row);
			Grid.SetColumnSpan(element, columnSpan);
			Grid.SetRowSpan(element, rowSpan);
		}

		#endregion
	}
}
