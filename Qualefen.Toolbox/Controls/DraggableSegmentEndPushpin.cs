using System;
using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// The track editor's handle at the end of the selected track segment (and at either end of a
    /// track marker). It takes keyboard focus, so the map does not refit while it is moved, and it
    /// reports while the mouse drags it; MapControl moves what it stands for.
    /// </summary>
    public class DraggableSegmentEndPushpin : Pushpin, IDraggable
    {
        private bool m_isDragging;

        public DraggableSegmentEndPushpin()
        {
            Focusable = true;
        }

        public bool IsDragging
        {
            get { return m_isDragging; }
            set
            {
                if (m_isDragging != value)
                {
                    m_isDragging = value;
                    if (IsDraggingChanged != null)
                        IsDraggingChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsDraggingChanged;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            IsDragging = CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            IsDragging = false;
        }
    }
}
