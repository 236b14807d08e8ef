/*
 * Lays out a current video, a datum video and an optional time-distance chart on a canvas, keeping
 * each video at the aspect ratio given by ToolboxAssets.VideoRatio. ArrangeControls works in a
 * layout frame whose X axis is the canvas width when the canvas is wider than a video and the
 * canvas height otherwise, so one set of column-and-row rules serves both orientations. It chooses
 * which controls show from their IsExpanded and HasData states, splits the X axis into columns,
 * and passes every position and size to SetPositionAndSize, which swaps the axes back for the
 * portrait frame.
 */
namespace Qualefen.Toolbox.CarAnalysis
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Toolbox.Controls;
    using Toolbox.Assets;

    public class VideoPageView : UserControl
    {
        protected static void ArrangeControls ( Canvas canvas, MediaControl currentVideo, MediaControl datumVideo, TimeDistanceChartControl chart )
        {
            double totalWidth = canvas.ActualWidth;
            double totalHeight = canvas.ActualHeight;

            // A canvas that has not been measured yet has zero size; returning here leaves the
            // controls as they are and avoids dividing by a zero height.
            if ( totalWidth <= 0 || totalHeight <= 0 )
                return;

            double canvasRatio = totalWidth / totalHeight;
            bool landscape = canvasRatio > ToolboxAssets.VideoRatio;
            
            double totalSizeX;
            double totalSizeY;
            double ratio;
            if ( landscape )
            {
                totalSizeX = totalWidth;
                totalSizeY = totalHeight;
                ratio = ToolboxAssets.VideoRatio;
            }
            else
            {
                // In portrait the axes are swapped and the ratio is inverted, so columns in this
                // frame become rows on screen.
                totalSizeX = totalHeight;
                totalSizeY = totalWidth;
                ratio = 1.0 / ToolboxAssets.VideoRatio;
            }

            double totalCanvasRatio = totalSizeX / totalSizeY;
            // The chart shows only when neither video is expanded, and then it takes half the X
            // extent; halving the ratio tests whether two videos still fit side by side in the
            // space that is left.
            bool chartVisible = chart != null && !currentVideo.IsExpanded && !datumVideo.IsExpanded;
            if ( chartVisible )
                totalCanvasRatio /= 2.0;

            Thickness videoMargin = currentVideo.Margin;
            
            // Only currentVideo's margin is read, and both videos are shrunk by it.
            double xMargin = videoMargin.Left + currentVideo.Margin.Right;
            double yMargin = videoMargin.Top +  currentVideo.Margin.Bottom;

            MediaControl firstMediaControl;
            MediaControl secondMediaControl;
            bool secondMediaControlVisible;

            // An expanded video always comes first and hides the other one, and if both are
            // expanded currentVideo wins; otherwise the datum video shows only when it has data.
            if ( currentVideo.IsExpanded )
            {
                firstMediaControl = currentVideo;
                secondMediaControl = datumVideo;
                secondMediaControlVisible = false;
            }
            else if ( datumVideo.IsExpanded )
            {
                firstMediaControl = datumVideo;
                secondMediaControl = currentVideo;
                secondMediaControlVisible = false;
            }
            else
            {
                firstMediaControl = currentVideo;
                secondMediaControl = datumVideo;
                secondMediaControlVisible = secondMediaControl.HasData;
            }

            // Show or hide
            firstMediaControl.Visibility = Visibility.Visible;							// Always visible
            secondMediaControl.Visibility = ( secondMediaControlVisible ) ? Visibility.Visible : Visibility.Collapsed;					// Based on HasData property
            if ( chart != null )
                chart.Visibility = ( chartVisible )	    ? Visibility.Visible : Visibility.Collapsed;	// Based on expanded state

            // Set sizes & locations
            int columnCount = 1;
            double columnWidth = totalSizeX;
            double rowHeight = totalSizeY;

            if ( chartVisible )
                columnCount += 1;

            if ( secondMediaControlVisible )
            {
                // The second video goes beside the first when the remaining space is wider than a
                // video, and below it otherwise, which halves the row height.
                if ( totalCanvasRatio > ratio )
                    columnCount += 1;
                else
                    rowHeight /= 2.0;          
            }

            columnWidth /= columnCount;

            // This is the largest cell of the video ratio that fits one column and one row. For
            // example, with ratio 2 on a 1600x600 landscape canvas with the chart and a second
            // video showing, 1600/600/2 = 1.33 is not above 2, so the videos stack, with rowHeight
            // 300 and two columns 800 wide; maxWidth = min(600, 800) = 600 and maxHeight =
            // min(400, 300) = 300.
            double maxWidth = Math.Min ( rowHeight * ratio, columnWidth );
            double maxHeight = Math.Min ( columnWidth / ratio, rowHeight );
            double mediaControlWidth = maxWidth - xMargin;
            double mediaControlHeight = maxHeight - yMargin;

            // This height covers only the stacked video block and is used to centre it along Y; it
            // is replaced by the full height before the chart is placed.
            double chartHeight = ( totalCanvasRatio <= ratio && secondMediaControlVisible ) ? 2.0 * maxHeight : maxHeight;

            // Determine offsets
            double firstOffsetX = ( columnCount == 1 ) ? ( totalSizeX - maxWidth ) / 2.0 : 0.0;
            // X is centred only when there is a single column, while Y centres the video block; in
            // the example above both offsets are 0 and the second video lands at (0, 300).
            double firstOffsetY = ( totalSizeY - chartHeight ) / 2.0;
            
            double secondOffsetX = ( totalCanvasRatio > ratio && secondMediaControlVisible )
                                                              ? firstOffsetX + maxWidth
                                                              : firstOffsetX;
            double secondOffsetY = ( totalCanvasRatio > ratio && secondMediaControlVisible )
                                                              ? firstOffsetY
                                                              : firstOffsetY + maxHeight;

            // The chart starts right after the videos and takes the rest of X and the full Y
            // extent; in the example it sits at X 600, 1000 wide and 600 high.
            double chartOffsetX = ( totalCanvasRatio > ratio && secondMediaControlVisible )
                                  ? 2 * maxWidth
                                  : maxWidth;
            double chartOffsetY = 0.0;

	        double chartWidth = totalSizeX - ( ( totalCanvasRatio > ratio && secondMediaControlVisible ) ? 2.0*maxWidth : maxWidth );
            chartHeight = totalSizeY;
            
            if ( landscape )
            {
                SetPositionAndSize ( firstMediaControl, firstOffsetX, firstOffsetY, mediaControlWidth, mediaControlHeight, false );
                SetPositionAndSize ( secondMediaControl, secondOffsetX, secondOffsetY, mediaControlWidth, mediaControlHeight, false );

                if ( chart != null )
                    SetPositionAndSize ( chart, chartOffsetX, chartOffsetY, chartWidth, chartHeight, false );
            }
            else
            {
                SetPositionAndSize ( firstMediaControl, firstOffsetX, firstOffsetY, mediaControlWidth, mediaControlHeight, true );
                SetPositionAndSize ( secondMediaControl, secondOffsetX, secondOffsetY, mediaControlWidth, mediaControlHeight, true );
                
                if ( chart != null )
                    SetPositionAndSize ( chart, chartOffsetX, chartOffsetY, chartWidth, chartHeight, true);
            }
        }

        /// <summary>
        /// With flip set, the layout frame's X becomes the canvas Top and its Y the Left, and the
        /// width and height swap to match.
        /// </summary>
        static void SetPositionAndSize ( FrameworkElement element, double x, double y, double sizeX, double sizeY, bool flip )
        {
            if ( flip )
            {
                Canvas.SetLeft ( element, y ); 
                Canvas.SetTop ( element, x ); 
                element.Width = sizeY;
                element.Height = sizeX;
            }
            else
            {
                Canvas.SetLeft ( element, x ); 
                Canvas.SetTop ( element, y ); 
                element.Width = sizeX;
                element.Height = sizeY;
            }
        }
    }
}
