using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using Qualefen.Toolbox.Models;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// A MapPolyline with a specific highlight material
    /// </summary>
    public class MapTrajectoryPolyline : MapPolyline
    {
        /// <summary>
        /// Highlight pen dependency property
        /// </summary>
        public static readonly DependencyProperty HighlightPenProperty = DependencyProperty.Register("HighlightPen", typeof(Pen), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnHighlightPenChanged));

        /// <summary>
        /// Outline pen dependency property
        /// </summary>
        public static readonly DependencyProperty OutlinePenProperty = DependencyProperty.Register("OutlinePen", typeof(Pen), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnOutlinePenChanged));

        /// <summary>
        /// Fill pen dependency property
        /// </summary>
        public static readonly DependencyProperty FillPenProperty = DependencyProperty.Register("FillPen", typeof(Pen), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnFillPenChanged));

        /// <summary>
        /// Map control reference dependency property
        /// </summary>
        public static readonly DependencyProperty MapControlProperty = DependencyProperty.Register("MapControl", typeof(Map), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnMapControlChanged));

        /// <summary>
        /// Draw points as ellipses dependency property
        /// </summary>
        public static readonly DependencyProperty DrawPointsProperty = DependencyProperty.Register("DrawPoints", typeof(Boolean), typeof(MapTrajectoryPolyline), new FrameworkPropertyMetadata(OnDrawPointsChanged));

        /// <summary>
        /// Gets or sets the highlight pen
        /// </summary>
        public Pen HighlightPen
        {
            get { return (Pen)GetValue(HighlightPenProperty); }
            set { SetValue(HighlightPenProperty, value); }
        }

        /// <summary>
        /// Invoked on highlight pen change
        /// </summary>
        static void OnHighlightPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnHighlightPenChanged();
        }

        /// <summary>
        /// Invoked on highlight pen change
        /// </summary>
        void OnHighlightPenChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Gets or sets the outline pen
        /// </summary>
        public Pen OutlinePen
        {
            get { return (Pen)GetValue(OutlinePenProperty); }
            set { SetValue(OutlinePenProperty, value); }
        }

        /// <summary>
        /// Invoked on outline pen change
        /// </summary>
        static void OnOutlinePenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnOutlinePenChanged();
        }

        /// <summary>
        /// Invoked on outline pen change
        /// </summary>
        void OnOutlinePenChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Gets or sets the fill pen
        /// </summary>
        public Pen FillPen
        {
            get { return (Pen)GetValue(FillPenProperty); }
            set { SetValue(FillPenProperty, value); }
        }

        /// <summary>
        /// Invoked on fill pen change
        /// </summary>
        static void OnFillPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnFillPenChanged();
        }

        /// <summary>
        /// Invoked on fill pen change
        /// </summary>
        void OnFillPenChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Gets or sets a map control to attach
        /// </summary>
        public Map MapControl
        {
            get { return (Map)GetValue(MapControlProperty); }
            set { SetValue(MapControlProperty, value); }
        }

        /// <summary>
        /// Invoked on map control change
        /// </summary>
        static void OnMapControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnMapControlChanged();
        }

        /// <summary>
        /// Invoked on map control change
        /// </summary>
        void OnMapControlChanged()
        {
            // Detach from the previous map before switching. Otherwise that map keeps this line
            // alive and keeps triggering redraws for a view it no longer shows.
            if (m_map != null)
            {
                m_map.ViewChangeOnFrame -= m_map_TargetViewChanged;
            }
            m_map = MapControl;
            if (m_map != null)
            {
                m_map.ViewChangeOnFrame += m_map_TargetViewChanged;
                // The base polyline stroke is removed so only the pens drawn in OnRender appear.
                // This happens only when a map is attached.
                Stroke = null;
            }
            Invalidate();
        }

        /// <summary>
        /// Gets or sets a value indicating whether to draw points as ellipses
        /// </summary>
        public Boolean DrawPoints
        {
            get { return (Boolean)GetValue(DrawPointsProperty); }
            set { SetValue(DrawPointsProperty, value); }
        }

        /// <summary>
        /// Invoked on draw points change
        /// </summary>
        static void OnDrawPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapTrajectoryPolyline)d).OnDrawPointsChanged();
        }

        /// <summary>
        /// Invoked on draw points change
        /// </summary>
        void OnDrawPointsChanged()
        {
            Invalidate();
        }

        Map m_map;
        bool m_dirty;

        /// <summary>
        /// Runs on every animation frame of a pan or zoom, so the path stays pinned to the map
        /// while the view moves rather than jumping only when the motion ends.
        /// </summary>
        void m_map_TargetViewChanged(object sender, MapEventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Override render to our specific needs
        /// </summary>
        /// <param name="dc">Drawing context</param>
        protected override void OnRender(DrawingContext dc)
        {
            // Cleared before drawing so that any change arriving during or after this render
            // queues another one.
            m_dirty = false;

            // Nothing is drawn without a map or with an empty location list. This also keeps
            // points.First() in DrawTrajectory from throwing.
            if (MapControl != null && Locations != null && Locations.Any())
            {
                // Every location must be a MapLocationModel, or the cast throws. Points are
                // recomputed from the current view on each render, so a zoom or pan moves them to
                // new pixels.
                var points = Locations.Cast<MapLocationModel>().Select(location => MapControl.LocationToViewportPoint(location)).ToList();

                DrawTrajectory(dc, points);
            }
        }

        void DrawTrajectory(DrawingContext dc, IList<Point> points)
        {
            if (!DrawPoints)
            {
                var geometry = new StreamGeometry();

                using (var context = geometry.Open())
                {
                    // The figure starts at the first point and PolyLineTo repeats it, which adds a
                    // zero-length first segment. The figure is unfilled and open, so the path is
                    // not closed back to its start.
                    context.BeginFigure(points.First(), false, false);

                    context.PolyLineTo(points, true, true);

                    context.Close();
                }

                // Draw order sets the layering: the highlight goes underneath, then the outline,
                // then the fill on top. The outline and highlight only show where they are wider
                // than the fill pen.
                if (HighlightPen != null)
                {
                    dc.DrawGeometry(null, HighlightPen, geometry);
                }
                if (OutlinePen != null)
                {
                    dc.DrawGeometry(null, OutlinePen, geometry);
                }
                // FillPen is drawn unconditionally. In point mode its Brush is read as well when
                // FillPen is set.
                dc.DrawGeometry(null, FillPen, geometry);
            }
            else
            {
                foreach (var point in points)
                {
                    // Each dot's radius is StrokeThickness, so its diameter is twice that; a
                    // thickness of 3 gives dots 6 pixels wide. The outline pen rims each dot,
                    // falling back to the fill pen when no outline pen is set.
                    dc.DrawEllipse(FillPen != null ? FillPen.Brush : null, OutlinePen ?? FillPen, point, StrokeThickness, StrokeThickness);
                }
            }
        }

        void Invalidate()
        {
            // Frame events and pen changes can arrive many times before the next render. The flag
            // collapses them into one InvalidateVisual call, and OnRender clears it so the next
            // change schedules a new pass.
            if (!m_dirty)
            {
                m_dirty = true;
                InvalidateVisual();
            }
        }
    }
}
