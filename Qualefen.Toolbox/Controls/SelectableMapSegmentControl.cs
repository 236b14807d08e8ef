/*
 * A map items control for one segment. A mouse press, a touch, or keyboard focus arriving anywhere
 * inside it makes its DataContext segment the only selection in Map, then sends keyboard focus to
 * the child item named PART_SegmentEnd. That child is looked up again each time Items changes, and
 * the focus move is queued on the dispatcher rather than done inside the input handler. While
 * Control is held, some key presses are marked handled here before the base class sees them.
 */
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Tracks;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Qualefen.Toolbox.Controls
{
    [TemplatePart(Name=PART_SegmentEnd, Type=typeof(DraggableSegmentEndPushpin))]
    public class SelectableMapSegmentControl 
        : MapItemsControl
    {
        private const string           PART_SegmentEnd  = "PART_SegmentEnd";
        public  static readonly DependencyProperty MapProperty     = DependencyProperty.Register("Map", typeof(IMapModel), typeof(SelectableMapSegmentControl));
        
        private FrameworkElement       m_segmentEnd     = null;

        static SelectableMapSegmentControl()
        {
            // Makes the default style lookup use this type's own key, so the themed template for
            // this control is applied rather than the base MapItemsControl one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectableMapSegmentControl), new FrameworkPropertyMetadata(typeof(SelectableMapSegmentControl)));
        }

        public SelectableMapSegmentControl()
        {
        }

        public IMapModel Map
        {
            get { return (IMapModel)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Runs on every collection change, so adding or removing the end item keeps the field
            // current; FirstOrDefault leaves it null when no item has that name.
            m_segmentEnd = Items.OfType<FrameworkElement>().FirstOrDefault(i => i.Name == PART_SegmentEnd);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            SelectAndFocusSegment();
            // Handled is set before calling base, so ancestor elements see the press as already
            // dealt with.
            e.Handled = true;
            base.OnMouseDown(e);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            SelectAndFocusSegment();
            e.Handled = true;
            base.OnTouchDown(e);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // Acts only when focus enters the control, not when it leaves.
            if (this.IsKeyboardFocusWithin)
            {
                SelectAndFocusSegment();
            }
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!e.Handled && this.IsKeyboardFocusWithin && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                switch(e.Key)
                {
                    case Key.OemPlus:
                        // Control+OemPlus is handled only when Shift is also down; without Shift
                        // it is left for other handlers.
                        e.Handled = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
                        break;

                    case Key.OemMinus:
                    case Key.Add:
                    case Key.Subtract:
                        e.Handled = true;
                        break;

                    // Comma and Separator are listed but left unhandled, the same as any key not
                    // named here.
                    case Key.OemComma:
                    case Key.Separator:
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        private void SelectAndFocusSegment()
        {
            if (Map != null)
            {
                // A null DataContext skips everything below; a DataContext of another type makes
                // this cast throw InvalidCastException.
                var segment = (MapSegmentModel)DataContext;
                if (segment != null)
                {
                    // Avoids reselecting when this segment is already the sole selection, e.g. a
                    // selection of exactly {segment} makes no SelectRange call.
                    if (Map.SelectedSegments.Count() != 1 || Map.SelectedSegments.First() != segment)
                    {
                        Map.SelectRange(segment, segment);
                    }
                    if (m_segmentEnd != null && !m_segmentEnd.IsKeyboardFocused)
                    {
                        // The field is checked again inside the queued call because OnItemsChanged
                        // may set it to null before the call runs.
                        Dispatcher.InvokeAsync(() =>
                        {
                            if (m_segmentEnd != null)
                            {
                                m_segmentEnd.Focus();
                            }
                        });
                    }
                }
            }
        }   
    }
}
