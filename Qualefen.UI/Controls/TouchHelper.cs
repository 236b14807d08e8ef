/*
 * Keeps one shared "active" element whose read-only IsMouseOver attached property is true while a
 * mouse or touch is over it, for elements that opt in through IsEnabled. Turning IsEnabled on
 * hooks that element's mouse and touch enter and leave events, and all such elements share one
 * static active element, so setting a new one first clears the old one. Each touch frame, and each
 * display-settings change, starts a ten-second mask during which a mouse enter clears the active
 * element instead of setting it. When a touch leaves the active element, a one-second timer clears
 * it unless something clears it sooner.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace Qualefen.UI.Controls
{
    public static class TouchHelper
    {
        // Enables touch processing
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(TouchHelper),
                new FrameworkPropertyMetadata(false, OnIsEnabledChanged));

        // Returns true if an element is under a touch
        internal static readonly DependencyPropertyKey IsMouseOverPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("IsMouseOver", typeof(bool), typeof(TouchHelper),
                new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsMouseOverProperty =
            IsMouseOverPropertyKey.DependencyProperty;

        /// <summary>
        /// With MinValue the elapsed time is huge, so mouse enters set the element until the first
        /// touch frame or display change.
        /// </summary>
        private static DateTime s_mouseEnterMaskStart = DateTime.MinValue;
        private static readonly TimeSpan s_mouseEnterMaskTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Only this element has IsMouseOver set to true; every enabled element competes for it.
        /// </summary>
        private static UIElement s_activeUIElement;
        /// <summary>
        /// Set by a touch enter so later touch enters are ignored until the touch leaves the active
        /// element or it is cleared.
        /// </summary>
        private static bool s_inTouch;
        private static readonly System.Windows.Threading.DispatcherTimer s_touchLeaveTimer =
            new System.Windows.Threading.DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>
        /// These subscriptions are static and stay for the process, so they fire whether or not any
        /// element has IsEnabled set.
        /// </summary>
        static TouchHelper()
        {
            Touch.FrameReported += Touch_FrameReported;
            SystemEvents.DisplaySettingsChanging +=SystemEvents_DisplaySettingsChanging;
            s_touchLeaveTimer.Tick += s_touchLeaveTimer_Tick;
        }

        public static bool GetIsEnabled(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (bool) element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(UIElement element, bool value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsMouseOver(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (bool) element.GetValue(IsMouseOverProperty);
        }

        private static void SetIsMouseOver(UIElement element, bool value)
        {
            element.SetValue(IsMouseOverPropertyKey, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var el = d as UIElement;
            // Targets that are not UIElements are ignored and get no handlers.
            if (el == null || e.NewValue == null)
                return;

            if ((bool) e.NewValue)
            {
                el.MouseEnter += element_MouseEnter;
                el.MouseLeave += element_MouseLeave;
                el.TouchEnter += element_TouchEnter;
                el.TouchLeave += element_TouchLeave;
            }
            else
            {
                el.MouseEnter -= element_MouseEnter;
                el.MouseLeave -= element_MouseLeave;
                el.TouchEnter -= element_TouchEnter;
                el.TouchLeave -= element_TouchLeave;
            }

        }
        
        private static void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            // Each frame restarts the ten-second mask, so mouse enters that soon follow touch
            // input do not set the element.
            s_mouseEnterMaskStart = DateTime.Now;
        }

        private static void SystemEvents_DisplaySettingsChanging(object sender, EventArgs e)
        {
            s_mouseEnterMaskStart = DateTime.Now;
            ClearActiveElement();
        }

        private static void element_MouseEnter(object sender, MouseEventArgs e)
        {
            // For example, a touch frame at 0 s followed by a mouse enter at 5 s is inside the
            // mask and clears the element, while a mouse enter at 11 s sets it.
            if (DateTime.Now - s_mouseEnterMaskStart > s_mouseEnterMaskTime)
            {
                // Not in TouchMask time interval

                var element = e.Source as UIElement;
                SetActiveElement(element);
            }
            else
            {
                ClearActiveElement();
            }
        }

        private static void element_MouseLeave(object sender, MouseEventArgs e)
        {
                ClearActiveElement();
        }

        private static void element_TouchEnter(object sender, TouchEventArgs e)
        {
            if(!s_inTouch)
            {
                SetActiveElement(e.Source as UIElement);
                s_inTouch = true;      
            }
        }

        private static void element_TouchLeave(object sender, TouchEventArgs e)
        {
            // Leaves from any element other than the active one do nothing, so the delay only runs
            // for the flagged element.
            if (e.Source as UIElement == s_activeUIElement)
            {
                s_inTouch = false;
                s_touchLeaveTimer.Start();      
            }
        }

        private static void s_touchLeaveTimer_Tick(object sender, EventArgs e)
        {
            ClearActiveElement();
        }

        private static void SetActiveElement(UIElement element)
        {
            // Clearing first resets the previous element's flag and touch state before the new
            // element takes over.
            ClearActiveElement();
            s_activeUIElement = element;
            if(s_activeUIElement != null) 
                SetIsMouseOver(s_activeUIElement, true);
        }

        private static void ClearActiveElement()
        {
            s_inTouch = false;
            // Stopping the timer keeps a pending tick from clearing an element that was set after
            // the touch left.
            s_touchLeaveTimer.Stop();
            if (s_activeUIElement != null)
            {
                SetIsMouseOver(s_activeUIElement, false);
                s_activeUIElement = null;
            }
        }
    }
}
