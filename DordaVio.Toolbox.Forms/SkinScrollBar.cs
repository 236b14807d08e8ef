/*
 * Paints a scroll bar from a SCROLLINFO snapshot and turns the mouse into scroll events. The thumb
 * length follows the page's share of the range, its start follows the position's share of
 * MaximumOffset, and PositionAt maps a pixel offset back to a position. A press on the track
 * before or after the thumb sends a large decrement or increment. A press on the thumb starts a
 * captured drag that sends ThumbTrack whenever the position changes, then ThumbPosition and
 * EndScroll on release. All events go to Update on the parent when it is a SkinScrollWnd.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DordaVio.Toolbox.Displays;

namespace DordaVio.Toolbox.Forms
{
    /// <summary>
    /// A scroll bar drawn in the colour scheme (track in the menu colour, thumb in the scroll bar
    /// colour) that <see cref="SkinScrollWnd"/> lays beside its hosted control. It shows the scroll
    /// info the window reads from the control, and hands the user's scrolling back to the window.
    /// </summary>
    internal sealed class SkinScrollBar : Control
    {
        /// <summary>
        /// Size in pixels below which the thumb never shrinks, so a large range still leaves a
        /// thumb to grab.
        /// </summary>
        const int MinimumThumbLength = 8;

        NativeMethods.SCROLLINFO m_scrollInfo;
        bool m_dragging;
        /// <summary>
        /// Distance from the thumb's start to the point grabbed, so that the thumb does not jump
        /// under the pointer during the drag.
        /// </summary>
        int m_dragOffset;
        /// <summary>
        /// Position shown while dragging; ThumbRectangle uses it in place of nPos.
        /// </summary>
        int m_dragPosition;

        public SkinScrollBar() {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            // Not selectable, so clicks on the bar do not take focus from the hosted control.
            SetStyle(ControlStyles.Selectable, false);
            // The colour scheme events are static and keep this bar referenced until Dispose
            // unsubscribes.
            ColorScheme.MenuColorChanged += ColorScheme_Changed;
            ColorScheme.ScrollBarColorChanged += ColorScheme_Changed;
        }

        /// <summary>Gets or sets whether this is a vertical bar.</summary>
        public bool IsVertical { get; set; }

        /// <summary>Sets the scroll state shown; while the thumb is dragged the drag position is kept.</summary>
        internal NativeMethods.SCROLLINFO ScrollInfo {
            get { return m_scrollInfo; }
            set {
                m_scrollInfo = value;
                Invalidate();
            }
        }

        int Length { get { return IsVertical ? Height : Width; } }

        /// <summary>Scroll positions nMin to nMin + MaximumOffset can be reached.</summary>
        int MaximumOffset {
            // For example, nMin 0, nMax 99 and nPage 10 give 100 - 10 = 90, so positions 0 to 90
            // can be reached; a page at least as large as the range gives 0.
            get { return Math.Max(0, m_scrollInfo.nMax - m_scrollInfo.nMin + 1 - (int)m_scrollInfo.nPage); }
        }

        int ThumbLength {
            get {
                // Computed in long so that a range spanning most of the int values does not
                // overflow.
                long range = (long)m_scrollInfo.nMax - m_scrollInfo.nMin + 1;
                if(range <= 0 || m_scrollInfo.nPage >= range)
                    return Length;
                // For example, a bar 200 px long with page 10 and range 100 gives a 20 px thumb;
                // page 1 gives 2 px, which is raised to 8; the result is capped at Length.
                return Math.Min(Length, Math.Max(MinimumThumbLength, (int)(Length * (long)m_scrollInfo.nPage / range)));
            }
        }

        int ThumbStart(int position) {
            int maximumOffset = MaximumOffset;
            if(maximumOffset == 0)
                return 0;
            int offset = Math.Max(0, Math.Min(maximumOffset, position - m_scrollInfo.nMin));
            // For example, with Length 200 and a 20 px thumb there is 180 px of travel; position
            // 45 of 90 places the thumb at 180 * 45 / 90 = 90.
            return (int)((long)(Length - ThumbLength) * offset / maximumOffset);
        }

        int PositionAt(int thumbStart) {
            int travel = Length - ThumbLength;
            // There is no travel when the thumb fills the bar, so every offset maps to nMin.
            if(travel <= 0)
                return m_scrollInfo.nMin;
            thumbStart = Math.Max(0, Math.Min(travel, thumbStart));
            // Adding half the travel rounds to the nearest position: a start of 90 gives (8100 +
            // 90) / 180 = 45, and a start of 1 gives (90 + 90) / 180 = 1.
            return m_scrollInfo.nMin + (int)(((long)thumbStart * MaximumOffset + travel / 2) / travel);
        }

        Rectangle ThumbRectangle {
            get {
                int start = ThumbStart(m_dragging ? m_dragPosition : m_scrollInfo.nPos);
                return IsVertical ? new Rectangle(0, start, Width, ThumbLength) : new Rectangle(start, 0, ThumbLength, Height);
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            using(Brush track = new SolidBrush(ColorScheme.MenuColor))
                e.Graphics.FillRectangle(track, ClientRectangle);
            // When nothing can be scrolled, only the track is drawn.
            if(MaximumOffset > 0) {
                Rectangle thumb = ThumbRectangle;
                // Insets the thumb 2 px on each side across the bar, leaving the track visible
                // around it.
                thumb.Inflate(IsVertical ? -2 : 0, IsVertical ? 0 : -2);
                using(Brush brush = new SolidBrush(ColorScheme.ScrollBarColor))
                    e.Graphics.FillRectangle(brush, thumb);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if(e.Button != MouseButtons.Left || MaximumOffset == 0)
                return;
            int at = IsVertical ? e.Y : e.X;
            Rectangle thumb = ThumbRectangle;
            int thumbStart = IsVertical ? thumb.Top : thumb.Left;
            if(at < thumbStart) {
                // Large steps carry the current nPos; the receiver chooses the new position.
                Scroll(ScrollEventType.LargeDecrement, m_scrollInfo.nPos);
            } else if(at >= thumbStart + ThumbLength) {
                Scroll(ScrollEventType.LargeIncrement, m_scrollInfo.nPos);
            } else {
                m_dragging = true;
                m_dragOffset = at - thumbStart;
                m_dragPosition = m_scrollInfo.nPos;
                // Capture keeps move and up events coming while the pointer is outside the bar.
                Capture = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if(!m_dragging)
                return;
            int position = PositionAt((IsVertical ? e.Y : e.X) - m_dragOffset);
            // Events are sent only when the mapped position changes, so small moves within one
            // position send nothing.
            if(position != m_dragPosition) {
                m_dragPosition = position;
                Invalidate();
                Scroll(ScrollEventType.ThumbTrack, position);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            if(!m_dragging)
                return;
            // The flag is cleared before the final events, so any later paint places the thumb
            // from nPos rather than from the drag.
            m_dragging = false;
            Capture = false;
            Scroll(ScrollEventType.ThumbPosition, m_dragPosition);
            Scroll(ScrollEventType.EndScroll, m_dragPosition);
        }

        void Scroll(ScrollEventType type, int value) {
            // A bar whose parent is not a SkinScrollWnd, or that has no parent, drops the event.
            SkinScrollWnd owner = Parent as SkinScrollWnd;
            if(owner != null)
                owner.Update(IsVertical, type, value);
        }

        void ColorScheme_Changed(object sender, EventArgs e) {
            Invalidate();
        }

        protected override void Dispose(bool disposing) {
            if(disposing) {
                // Unsubscribing releases the static events' hold on this bar, which otherwise
                // keeps it alive and invalidating after disposal.
                ColorScheme.MenuColorChanged -= ColorScheme_Changed;
                ColorScheme.ScrollBarColorChanged -= ColorScheme_Changed;
            }
            base.Dispose(disposing);
        }
    }
}
