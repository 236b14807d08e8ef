/*
 * Draws a trajectory on a Bing WPF map in its own OnRender instead of the base polyline stroke:
 * each location is projected to a viewport point through the bound Map, and the points are drawn
 * either as a layered line (highlight, outline and fill pens) or as one dot per point. Every pen,
 * map or mode change, and every frame of a map view change, goes through Invalidate, which uses
 * m_dirty to ask for at most one redraw until OnRender runs and clears it. MapControl must be set
 * for anything to be drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.Toolbox.Displays.AerialMap.Models;

namespace DordaVio.Toolbox.Displays.AerialMap.Controls
{
    public class MapTrajectoryPolyline : MapPolyline
    {
        /// <summary>
        /// Map currently subscribed to, kept so the handler can be removed from it when MapControl
        /// changes.
        /// </summary>
        Map                         m_map;
        /// <summary>
        /// True between a requested redraw and the next OnRender, so repeated changes in that time
        /// cost one InvalidateVisual.
        /// </summary>
        bool                        m_dirty;

        public static readonly DependencyProperty HighlightPenProperty = DependencyProperty.Register("HighlightPen", typeof(Pen), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnHighlightPenChanged));
        public Pen HighlightPen
        {
            get { return (Pen)GetValue(HighlightPenProperty); }
            set { SetValue(HighlightPenProperty, value); }
        }
        static void OnHighlightPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnHighlightPenChanged();
        }
        void OnHighlightPenChanged()
        {
            Invalidate();
        }

        public static readonly DependencyProperty OutlinePenProperty = DependencyProperty.Register("OutlinePen", typeof(Pen), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnOutlinePenChanged));
        public Pen OutlinePen
        {
            get { return (Pen)GetValue(OutlinePenProperty); }
            set { SetValue(OutlinePenProperty, value); }
        }
        static void OnOutlinePenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnOutlinePenChanged();
        }
        void OnOutlinePenChanged()
        {
            Invalidate();
        }

        public static readonly DependencyProperty FillPenProperty = DependencyProperty.Register("FillPen", typeof(Pen), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnFillPenChanged));
        public Pen FillPen
        {
            get { return (Pen)GetValue(FillPenProperty); }
            set { SetValue(FillPenProperty, value); }
        }
        static void OnFillPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnFillPenChanged();
        }
        void OnFillPenChanged()
        {
            Invalidate();
        }

        public static readonly DependencyProperty MapControlProperty = DependencyProperty.Register("MapControl", typeof(Map), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnMapControlChanged));
        public Map MapControl
        {
            get { return (Map)GetValue(MapControlProperty); }
            set { SetValue(MapControlProperty, value); }
        }
        static void OnMapControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnMapControlChanged();
        }
        void OnMapControlChanged()
        {
            // Detach from the previous map first so a replaced map no longer triggers redraws of
            // this line.
            if (m_map != null)
            {
                m_map.ViewChangeOnFrame -= m_map_TargetViewChanged;
            }
            m_map = MapControl;
            if (m_map != null)
            {
                m_map.ViewChangeOnFrame += m_map_TargetViewChanged;
                // Clears the inherited Stroke, leaving the visible line to the pens drawn in
                // OnRender.
                Stroke = null;
            }
            Invalidate();
        }

        public static readonly DependencyProperty DrawPointsProperty = DependencyProperty.Register("DrawPoints", typeof(bool), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnDrawPointsChanged));
        public bool DrawPoints
        {
            get { return (bool)GetValue(DrawPointsProperty); }
            set { SetValue(DrawPointsProperty, value); }
        }
        static void OnDrawPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnDrawPointsChanged();
        }
        void OnDrawPointsChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Viewport points depend on the current view, so the line is redrawn on each frame of a
        /// pan or zoom.
        /// </summary>
        private void m_map_TargetViewChanged(object sender, MapEventArgs e)
        {
            Invalidate();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Clear Dirty State
            m_dirty = false;

            // Put Striped Path on Top
            if (MapControl != null && Locations != null && Locations.Any())
            {
                // Every location must be a MapLocationModel for Cast to succeed. Distinct drops
                // any repeated viewport point, so locations that project to the same pixel
                // collapse; if all of them do, one point is left and the single-point branch draws
                // it.
                List<Point> points = Locations.Cast<MapLocationModel>().Select(location => MapControl.LocationToViewportPoint(location)).Distinct().ToList();
                DrawTrajectory(dc, points);
            }
        }

        void DrawTrajectory(DrawingContext dc, IList<Point> points)
        {
            // Count is at least 1 here, since OnRender only calls this with some locations and
            // Distinct keeps one of each.
            if (!DrawPoints)
            {
                // Draw Simple Polyline
                if (points.Count > 1)
                {
                    StreamGeometry geom = new StreamGeometry();
                    using (StreamGeometryContext ctx = geom.Open())
                    {
                        ctx.BeginFigure(points.First(), false, false);
                        // Pens are drawn in order highlight, outline, fill, so each later stroke
                        // sits on top; a wider highlight or outline pen shows as a border around
                        // the fill.
                        ctx.PolyLineTo(points, true, true);
                        ctx.Close();
                    }
                    if (HighlightPen != null)
                    {
                        dc.DrawGeometry(null, HighlightPen, geom);
                    }
                    if (OutlinePen != null)
                    {
                        dc.DrawGeometry(null, OutlinePen, geom);
                    }
                    dc.DrawGeometry(null, FillPen, geom);
                }
                else
                {
                    // A single distinct point gets a filled square of side StrokeThickness centred
                    // on it; with thickness 6 at (100, 50) the rect is (97, 47, 6, 6).
                    Point point = points.Single();
                    double size = StrokeThickness / 2;
                    Rect rect = new Rect(point.X - size, point.Y - size, StrokeThickness, StrokeThickness);
                    dc.DrawRectangle(FillPen.Brush, null, rect);
                }
            }
            else
            {
                // In point mode each point is a circle of diameter StrokeThickness, filled with
                // FillPen's brush and edged with OutlinePen, or FillPen when no outline pen is
                // set.
                double radius = StrokeThickness / 2;
                foreach (Point point in points)
                {
                    dc.DrawEllipse(FillPen.Brush, OutlinePen ?? FillPen, point, radius, radius);
                }
            }
        }

        /// <summary>
        /// Only the first call after a render requests a redraw; OnRender resets m_dirty so later
        /// changes request another.
        /// </summary>
        void Invalidate()
        {
            if (!m_dirty)
            {
                m_dirty = true;
                InvalidateVisual();
            }
        }
    }
}
